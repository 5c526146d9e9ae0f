// Part of the client object model stand-in: the search service over the farm. It indexes the list items of
// every site of the farm when a query runs and answers keyword queries (KQL): free-text terms, property
// restrictions "Property:value" (contains) and "Property=value" (equals), AND (the default) and OR.
// Managed properties: Title, Path, FileName, FileExtension, Author, DisplayAuthor, Editor, and for each
// column its internal name, also with an "OWS..." suffix (SharedWithUsersOWSUser, AuthorOWSUser, ...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Client.Search.Query;

namespace Microsoft.SharePoint.Client
{
    internal static class FarmSearch
    {
        private static readonly string[] DefaultProperties = { "Title", "Path", "Author", "FileExtension" };

        /// <summary>
        /// Every item of the farm is read when the query runs, so there is no crawl delay as in
        /// SharePoint search, and hits keep enumeration order rather than relevance ranking.
        /// </summary>
        public static ResultTableCollection Run(string contextUrl, string queryText, List<string> selectProperties, int startRow, int rowLimit)
        {
            List<List<string>> anyOf = Parse(queryText ?? string.Empty);
            List<Dictionary<string, string>> hits = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> document in Documents())
                if (anyOf.Any(allOf => allOf.All(term => Matches(document, term))))
                    hits.Add(document);

            IEnumerable<string> columns = selectProperties.Count > 0 ? selectProperties : DefaultProperties.ToList();
            List<IDictionary<string, object>> rows = hits.Skip(startRow).Take(rowLimit > 0 ? rowLimit : int.MaxValue)
                .Select(d => (IDictionary<string, object>)columns.Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(c => c, c => (object)Value(d, c), StringComparer.OrdinalIgnoreCase))
                .ToList();
            ResultTableCollection tables = new ResultTableCollection();
            tables.Add(new ResultTable { TableType = "RelevantResults", ResultRows = rows, RowCount = rows.Count, TotalRows = hits.Count });
            return tables;
        }

        /// <summary>OR-groups of AND-ed terms.</summary>
        private static List<List<string>> Parse(string text)
        {
            List<List<string>> groups = new List<List<string>> { new List<string>() };
            // Only OR and AND are recognised; NOT, parentheses and trailing * wildcards, which KQL
            // supports, stay literal terms, and quotes are simply removed.
            foreach (Match token in Regex.Matches(text, "(?:[^\\s\"]*\"[^\"]*\")+[^\\s\"]*|\\S+"))
            {
                string value = token.Value;
                if (value == "OR")
                    groups.Add(new List<string>());
                else if (value != "AND")
                    groups[groups.Count - 1].Add(value.Replace("\"", string.Empty));
            }
            return groups;
        }

        private static bool Matches(Dictionary<string, string> document, string term)
        {
            Match restriction = Regex.Match(term, "^([A-Za-z_][A-Za-z0-9_]*)(:|=)(.*)$");
            if (!restriction.Success)
                return document.Values.Any(v => v != null && v.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
            string value = Value(document, restriction.Groups[1].Value);
            string wanted = restriction.Groups[3].Value;
            if (value == null)
                return false;
            if (restriction.Groups[2].Value == "=")
                return value.Split(new[] { " | ", ";" }, StringSplitOptions.None).Any(v => string.Equals(v.Trim(), wanted, StringComparison.OrdinalIgnoreCase));
            return value.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string Value(Dictionary<string, string> document, string property)
        {
            string value;
            if (document.TryGetValue(property, out value))
                return value;
            int ows = property.IndexOf("OWS", StringComparison.Ordinal);
            if (ows > 0 && document.TryGetValue(property.Substring(0, ows), out value))
                return value;
            return null;
        }

        private static IEnumerable<Dictionary<string, string>> Documents()
        {
            foreach (SPWebApplication application in SPWebService.ContentService.WebApplications)
                foreach (SPSite site in application.Sites)
                    foreach (SPWeb web in site.AllWebs)
                        foreach (SPList list in web.Lists)
                            foreach (SPListItem item in list.GetItems(new SPQuery { ViewAttributes = "Scope=\"RecursiveAll\"" }))
                                yield return Document(web, list, item);
        }

        private static Dictionary<string, string> Document(SPWeb web, SPList list, SPListItem item)
        {
            Dictionary<string, string> document = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (SPField field in list.Fields)
                document[field.InternalName] = Text(web, field, item[field.InternalName]);
            string host = web.Site.Url.Substring(0, web.Site.Url.Length - web.Site.ServerRelativeUrl.TrimEnd('/').Length);
            if (item.File != null)
            {
                document["Path"] = host + item.File.ServerRelativeUrl;
                document["FileName"] = item.File.Name;
                int dot = item.File.Name.LastIndexOf('.');
                document["FileExtension"] = dot < 0 ? string.Empty : item.File.Name.Substring(dot + 1);
            }
            else
                document["Path"] = host + list.RootFolder.ServerRelativeUrl + "/DispForm.aspx?ID=" + item.ID;
            document["Title"] = string.IsNullOrEmpty(item.Title) ? item.Name : item.Title;
            object author = list.Fields.ContainsField("Author") ? item["Author"] : null;
            if (author != null)
                document["DisplayAuthor"] = string.Join(";", author.ToString().Split(new[] { ";#" }, StringSplitOptions.None).Where((part, i) => i % 2 == 1));
            return document;
        }

        /// <summary>A column value as search text; a person is indexed by email, display name and login.</summary>
        private static string Text(SPWeb web, SPField field, object value)
        {
            if (value == null)
                return null;
            string text = value.ToString();
            if (field.Type != SPFieldType.User)
                return text;
            List<string> people = new List<string>();
            string[] parts = text.Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                int id;
                SPUser user = int.TryParse(parts[i], out id) ? web.SiteUsers.Cast<SPUser>().FirstOrDefault(u => u.ID == id) : null;
                people.Add(user == null ? parts[i + 1] : user.Email + " | " + user.Name + " | " + user.LoginName);
            }
            return string.Join(";", people);
        }
    }
}
