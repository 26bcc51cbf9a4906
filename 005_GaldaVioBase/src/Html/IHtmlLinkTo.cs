namespace GaldaVio.Base
{
    /// <summary>
    /// A link in a page's menu: its text and where it goes. Links not to be exported are left out.
    /// </summary>
    public interface IHtmlLinkTo
    {
        string Name { get; }
        string URL { get; }
        bool Export { get; }
    }
}
