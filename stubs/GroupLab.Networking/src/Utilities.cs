// Replacement for the outside toolkit GroupLab.Networking (not the original): the namespace
// GroupLab.Utilities is imported by the camera module but nothing from it is used.
namespace GroupLab.Utilities
{
	internal static class UtilitiesNamespace
	{
	}
}
