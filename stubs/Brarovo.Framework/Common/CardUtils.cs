// Stand-in for Brarovo.Framework.Common.CardUtils: masks a card track for logs, keeping the last 4 characters.
namespace Brarovo.Framework.Common
{
    public static class CardUtils
    {
        public static string MaskCardTrack(string track)
        {
            if (track == null || track.Length <= 4)
                return track;
            return new string('*', track.Length - 4) + track.Substring(track.Length - 4);
        }
    }
}
