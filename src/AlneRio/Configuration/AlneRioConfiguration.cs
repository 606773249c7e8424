/*
 * Provides a factory method that returns a new configuration object.
 */
namespace AlneRio.Configuration {
	public class AlneRioConfiguration {
		public static AlneRioConfiguration Create() {
			return new AlneRioConfiguration();
		}
	}
}
