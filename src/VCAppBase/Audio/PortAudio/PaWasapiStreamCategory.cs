namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Values mirror the Windows audio stream categories and are not contiguous, so keep the
    /// explicit numbers when adding entries.
    /// </summary>
    public enum PaWasapiStreamCategory : uint
    {
        eAudioCategoryOther = 0,
        eAudioCategoryCommunications = 3,   //Real-time communications, such as VOIP or chat.
        eAudioCategoryAlerts = 4,   //Alert sounds.
        eAudioCategorySoundEffects = 5, //Sound effects.
        eAudioCategoryGameEffects = 6,  //Game sound effects.
        eAudioCategoryGameMedia = 7,    //Background audio for games.
        eAudioCategoryGameChat = 8, //Game chat, such as microphone input from the player.
        eAudioCategorySpeech = 9,   //Speech.
        eAudioCategoryMovie = 10,   //Stream that is playing the audio track of a movie or TV show, or any sort of real-time dialogue.
        eAudioCategoryMedia = 11    //Music or other sound.
    }
}
