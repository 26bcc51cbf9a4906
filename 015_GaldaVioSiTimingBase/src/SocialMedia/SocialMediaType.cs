namespace GaldaVio.SiTimingBase.SocialMedia
{
    /// <summary>
    /// The kinds of social media account a competitor can give; stored by name in
    /// SocialMediaField.Type.
    /// </summary>
    public enum SocialMediaType
    {
        NotSpecified,
        Other,
        SMS,
        EMail,
        Facebook,
        X,
        Instagram,
        Attackpoint,
        Strava,
        PowerOfTen,
        GooglePlus,
        LinkedIn,
        Snapchat,
        Pinterest,
        Tumblr,
        Flickr,
        Bluesky,
        TikTok,
        JustGiving,
        VirginMoneyGiving
    }
}
