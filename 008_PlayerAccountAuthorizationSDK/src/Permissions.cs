/*
 * Lists the named permissions a player account can hold. Members with an EnumMember attribute
 * carry a wire name that differs from their identifier. No member sets a number, so each one's
 * numeric value comes from its position in the list.
 */
namespace PlayerAccountAuthorizationSDK
{
    using System.Runtime.Serialization;
    public enum Permissions
    {
        /// <summary>
        /// MusicLibrary is 0, which is also the default value, and each later member is one more
        /// than the one before. Inserting or reordering members shifts every number stored or sent
        /// as an integer.
        /// </summary>
        MusicLibrary,
        VideoLibrary,
        LiveStreams,
        SignaturePlaylists,
        EssentialPlaylists,
        ThemedPlaylists,
        GenrePlaylists,
        PlaylistBuilder,
        ArtistSongBlocks,
        UnlimitedCustomPlaylists,
        ExplicitLibrary,
        RemoteManagement,
        LivePlaylistControl,
        SongSearch,

        RestrictedAccess,
        AudioInfotainment,
        VideoInfotainment,
        CustomInfotainmentUpload,
        VideoText,
        VideoOverrides,
        PhoneSupport,

        /// <summary>
        /// Serializers that honor EnumMemberAttribute use this Value as the text in place of the
        /// identifier. Members without the attribute, such as PhoneSupport, keep their own name as
        /// text.
        /// </summary>
        [EnumMember(Value = "myJAM")]
        MyJam,

        [EnumMember(Value = "myJAMFree")]
        MyJamFree,

        PROUSAVideo,
        PROUSAMusic,
        PROCAN,

        /// <summary>
        /// C# identifiers cannot contain hyphens, so the identifier drops them: PROUSAGMRVIDEO maps
        /// to "PRO-USAGMRVIDEO".
        /// </summary>
        [EnumMember(Value = "PRO-USAGMRVIDEO")]
        PROUSAGMRVIDEO,

        [EnumMember(Value = "PRO-USAGMRAUDIO")]
        PROUSAGMRAUDIO,

        [EnumMember(Value = "PRO-USA2AUDIO")]
        PROUSA2AUDIO,

        [EnumMember(Value = "PRO-USA2VIDEO")]
        PROUSA2VIDEO,

        SongHistory,
        ViralVideo,

        ExecuteScheduler,
        AccessScheduler,

        /// <summary>
        /// The wire name keeps an underscore that the identifier leaves out, so
        /// ContentExperiencePlus maps to "Content_ExperiencePlus".
        /// </summary>
        [EnumMember(Value = "Content_ExperiencePlus")]
        ContentExperiencePlus,

        [EnumMember(Value = "Content_DigitalSignage")]
        ContentDigitalSignage,

        [EnumMember(Value = "Content_AudioMessaging")]
        ContentAudioMessaging,

        SchedulingAutomation,
        ContentBlocks,
        EnterpriseManagement,

        [EnumMember(Value = "Playlists_BarsRestaurants")]
        PlaylistsBarsRestaurants,

        [EnumMember(Value = "Playlists_Bowling")]
        PlaylistsBowling,

        [EnumMember(Value = "Playlists_FEC")]
        PlaylistsFEC,

        [EnumMember(Value = "Playlists_SK8")]
        PlaylistsSK8,

        [EnumMember(Value = "Playlists_Jump")]
        PlaylistsJump,

        [EnumMember(Value = "Playlists_Family")]
        PlaylistsFamily,

        [EnumMember(Value = "Playlists_GameDay")]
        PlaylistsGameDay,

        [EnumMember(Value = "Playlists_ThemesEvents")]
        PlaylistsThemesEvents,

        [EnumMember(Value = "Playlists_Christian")]
        PlaylistsChristian,

        [EnumMember(Value = "Playlists_Genre")]
        PlaylistsGenre,

        [EnumMember(Value = "Playlists_Decade")]
        PlaylistsDecade,

        [EnumMember(Value = "Playlists_Seasonal")]
        PlaylistsSeasonal,

        [EnumMember(Value = "Playlists_Disney")]
        PlaylistsDisney,

        [EnumMember(Value = "Content_ExperiencePlusAudio")]
        ContentExperiencePlusAudio,

        [EnumMember(Value = "Content_ExperiencePlusVideo")]
        ContentExperiencePlusVideo,

        [EnumMember(Value = "Content_PromoteAudio")]
        ContentPromoteAudio,

        [EnumMember(Value = "Content_PromoteVideo")]
        ContentPromoteVideo,

        /// <summary>
        /// Adding new members after RemoteControl leaves the numbers of all existing members
        /// unchanged.
        /// </summary>
        PromoteBuilder,
        OfflineMode,
        PlayHistory,
        SeasonalEvents,
        PlayerCommands,
        Favorites,
        AutoMatchPlaylists,
        RemoteControl,
    }
}
