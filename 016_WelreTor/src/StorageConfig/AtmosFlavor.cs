/*
 * Enumeration with an explicit Unknown value of zero and two named flavors.
 */
namespace WelreTor.StorageConfig
{
    public enum AtmosFlavor
    {
        Unknown = 0,
        ATT = 1,
        Peer1 = 2,
    }
}
