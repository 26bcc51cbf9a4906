namespace GaldaVio.UpdateCheck
{
    using System;

    /// <summary>
    /// Simple object to handle direct download objects.
    /// </summary>
    [Serializable]
    public sealed class DirectDownload
    {
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public long Size { get; set; }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        public string Format { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectDownload"/> class.
        /// </summary>
        public DirectDownload()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectDownload"/> class.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="description">The description.</param>
        /// <param name="size">The size.</param>
        /// <param name="format">The format.</param>
        public DirectDownload(string url, string description, string size, string format)
        {
            Url = url;
            Description = description;
            long iSize = 0;
            // An unparsable or null size leaves Size at 0 instead of throwing.
            long.TryParse(size, out iSize);
            Size = iSize;
            Format = format;
        }
    }
}
