// STAND-IN for the sound devices, which can't be had here: a device is there when its configured name is set.
namespace PELDEBEX.Library.DirectSound
{
    public static class AudioMedia
    {
        public enum MediaAvailability
        {
            Available,
            /// <summary>
            /// Neither device
            /// </summary>
            None,
            /// <summary>
            /// The check failed
            /// </summary>
            Failed,
            /// <summary>
            /// One of the two devices is missing
            /// </summary>
            Lack
        }

        public static MediaAvailability CheckMediaAvailability(string playbackDevice, string recordingDevice)
        {
            bool ifPlayback = !string.IsNullOrEmpty(playbackDevice);
            bool ifRecording = !string.IsNullOrEmpty(recordingDevice);
            if (ifPlayback && ifRecording)
                return MediaAvailability.Available;
            return ifPlayback || ifRecording ? MediaAvailability.Lack : MediaAvailability.None;
        }
    }
}
