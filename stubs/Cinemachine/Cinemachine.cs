// Stand-in for the Cinemachine package: two scripts only name its namespace.
namespace Cinemachine
{
}
