namespace GaldaVio.Base
{
    /// <summary>
    /// The three lines that head a results page: the event's name, its date or second title, and
    /// what the page holds (for example "Provisional Results"). The second and third may be empty.
    /// </summary>
    public class HtmlPageTitle
    {
        private string firstTitle;
        private string secondTitle;
        private string thirdTitle;

        public HtmlPageTitle(string firstTitle, string secondTitle, string thirdTitle)
        {
            this.firstTitle = firstTitle;
            this.secondTitle = secondTitle;
            this.thirdTitle = thirdTitle;
        }

        public string FirstTitle { get { return firstTitle; } }
        public string SecondTitle { get { return secondTitle; } }
        public string ThirdTitle { get { return thirdTitle; } }
    }
}
