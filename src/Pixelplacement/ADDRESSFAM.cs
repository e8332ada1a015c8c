/*
 * Tells apart the two IP address families, IPv4 and IPv6.
 */
namespace Pixelplacement
{
    public enum ADDRESSFAM
    {
        IPv4,
        IPv6,
    }
}
