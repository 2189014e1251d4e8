// Stand-in for the host CMS's Sheer wizard form: walks its pages in order; the shell host fills Pages from the layout.
using System.Collections.Generic;
using Sitecore.Web.UI.HtmlControls;

namespace Sitecore.Web.UI.Pages
{
    public class WizardForm
    {
        protected Button BackButton = new Button { ID = "BackButton" };
        protected Button NextButton = new Button { ID = "NextButton" };

        public List<string> Pages { get; } = new List<string>();

        public string Active { get; set; }

        public void Next()
        {
            this.Go(this.Pages.IndexOf(this.Active) + 1);
        }

        public void Back()
        {
            this.Go(this.Pages.IndexOf(this.Active) - 1);
        }

        protected virtual bool ActivePageChanging(string page, ref string newpage)
        {
            return true;
        }

        protected virtual void ActivePageChanged(string page, string oldPage)
        {
            this.BackButton.Disabled = this.Pages.IndexOf(page) <= 0;
            this.NextButton.Disabled = this.Pages.IndexOf(page) >= this.Pages.Count - 1;
        }

        private void Go(int index)
        {
            if (index < 0 || index >= this.Pages.Count)
            {
                return;
            }

            var newpage = this.Pages[index];
            if (!this.ActivePageChanging(this.Active, ref newpage))
            {
                return;
            }

            var oldPage = this.Active;
            this.Active = newpage;
            this.ActivePageChanged(newpage, oldPage);
        }
    }
}
