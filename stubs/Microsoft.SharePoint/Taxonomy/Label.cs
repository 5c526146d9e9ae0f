// Stand-in for Microsoft.SharePoint.Taxonomy.Label: a name of a term in one language.

namespace Microsoft.SharePoint.Taxonomy
{
    public class Label
    {
        internal Label(Term term, string value, int language, bool isDefault)
        {
            Term = term;
            Value = value;
            Language = language;
            IsDefaultForLanguage = isDefault;
        }

        public Term Term { get; private set; }
        public string Value { get; set; }
        public int Language { get; private set; }
        public bool IsDefaultForLanguage { get; private set; }
    }
}
