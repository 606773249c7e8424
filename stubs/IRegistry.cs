// Stand-in for an outside library's registry interface, which is not available here.
// AlneRioConfigurationService.GetConfig takes one and never reads it, so it has no members.
namespace Internal.Rothko {
	public interface IRegistry {
	}
}
