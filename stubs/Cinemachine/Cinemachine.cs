// Stand-in for the Cinemachine package: two scripts only name its namespace, which needs a type to exist.
namespace Cinemachine
{
	internal static class CinemachinePlaceholder { }
}
