namespace AlneRio.Configuration {
	using System.IO;
	using System.Runtime.Versioning;
	using Internal.Rothko;

	public class AlneRioConfigurationService {
		AlneRioConfiguration _config;
		string _baseDirectory;
		string _testRunnerConfigPath;

		public AlneRioConfigurationService(string baseDirectory, string testRunnerConfigPath) {
			_baseDirectory = baseDirectory;
			_testRunnerConfigPath = testRunnerConfigPath;
		}

		/// <summary>
		/// The first configuration created is cached for the life of this service; the registry
		/// argument is not read.
		/// </summary>
		public AlneRioConfiguration GetConfig(IRegistry registry) {
			if (_config == null) {
				_config = AlneRioConfiguration.Create();
			}
			return _config;
		}
		public string ConfigFile {
			get { 
				if ((_testRunnerConfigPath == null)) {
					return null;
				} else {
					return Path.Combine(_baseDirectory, _testRunnerConfigPath);
				}
			}
		}
		
		/// <summary>
		/// Relative paths resolve against the config file's directory, or the base directory when
		/// there is no config file; null or empty paths come back unchanged.
		/// </summary>
		public string GetFullPath(string path) {
			if ((path != null) && (path != "")) {
				if (!Path.IsPathRooted(path)) {
					string location = ConfigFile == null ? _baseDirectory : Path.GetDirectoryName(ConfigFile);
					path = Path.Combine(location, path);
				}
			}
			return path;
		}
	}
}
