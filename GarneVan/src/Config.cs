/*
 * Supplies the fixed key that DongleInfo.Save and Load pass to XmlTools.
 */
namespace GarneVan
{
    internal class Config
    {
        public static string key_DongleInfo { get { return "<DONGLE_INFO_KEY>"; } }
    }
}
