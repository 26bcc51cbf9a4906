using System.Collections.Generic;
using GaldaVio.Constants;

namespace GaldaVio.Base
{
    /// <summary>
    /// A results page that carries the online results meta tags (event, date, status…), which the
    /// online results service reads from the pages it is sent. Each tag is written as
    /// &lt;meta name="PREFIX+TAG" content="VALUE"&gt;.
    /// </summary>
    public abstract class HTMLFileBaseWithOnlineResultsMetaTags : HTMLFileBase
    {
        protected HTMLFileBaseWithOnlineResultsMetaTags(Application application) : base(application)
        {
        }

        protected abstract Dictionary<OnlineResultsMetaTag, string> GetMetaTags();

        protected override void AddMetaTags(HTML5 html)
        {
            Dictionary<OnlineResultsMetaTag, string> metaTags = GetMetaTags();
            if (metaTags != null)
            {
                foreach (KeyValuePair<OnlineResultsMetaTag, string> metaTag in metaTags)
                {
                    html.AddElement("meta",
                        new HTML5.Attribute("name", RalteRelToAdminConstants.OnlineResultsMetaTagPrefix + metaTag.Key.ToString()),
                        new HTML5.Attribute("content", metaTag.Value ?? string.Empty));
                }
            }
        }
    }
}
