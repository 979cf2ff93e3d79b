/*
 * Plain data holder whose three arrays each get four slots at construction, with the identifier
 * starting empty.
 */
namespace BMS_B7
{
    public class ChgrSettingInfo
    {
        public byte[] DisPow;
        public byte[] DisEndVol;
        public string[] ChannelId;
        public string ChgrId;

        public ChgrSettingInfo()
        {
            this.DisPow = new byte[4];
            this.DisEndVol = new byte[4];
            this.ChannelId = new string[4];
            // Empty rather than null, so string members can be called on it straight after
            // construction.
            this.ChgrId = "";
        }
    }
}
