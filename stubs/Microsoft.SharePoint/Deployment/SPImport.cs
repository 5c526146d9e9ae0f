// Stand-in for Microsoft.SharePoint.Deployment.SPImport: reads a package written by SPExport and
// puts its webs, lists and items into the web of SiteUrl/WebUrl: webs missing there are created
// with their template, lists are found by title or created with their URL and template, and every
// item is added with the column values the list has (columns it lacks are added as text). Started is raised with the
// top-level objects before anything is written; a failure on one object raises Error and the rest
// go on. LogFilePath gets a line per object.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Microsoft.SharePoint.Deployment
{
    public class SPImport : IDisposable
    {
        private readonly List<string> log = new List<string>();

        public SPImport(SPImportSettings settings)
        {
            Settings = settings;
        }

        public SPImportSettings Settings { get; private set; }

        public event EventHandler<SPDeploymentEventArgs> Started;
        public event EventHandler<SPDeploymentErrorEventArgs> Error;

        public void Run()
        {
            SPImportSettings s = Settings;
            // Here a package is one XML file, compressed with GZip when FileCompression is set,
            // unlike SharePoint, whose uncompressed packages are a folder of files and whose
            // compressed .cmp packages are cabinet files.
            string path = Path.Combine(s.FileLocation ?? "", (s.BaseFileName ?? "") + (s.FileCompression ? ".cmp" : ".xml"));
            if (!File.Exists(path))
                throw new SPException("The import package " + path + " does not exist.");

            XmlDocument package = new XmlDocument();
            using (FileStream file = File.OpenRead(path))
            using (Stream input = s.FileCompression ? (Stream)new GZipStream(file, CompressionMode.Decompress) : file)
                package.Load(input);

            List<SPImportObject> roots = new List<SPImportObject>();
            List<XmlElement> elements = new List<XmlElement>();
            foreach (XmlNode node in package.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                elements.Add(element);
                roots.Add(new SPImportObject(element.Name == "Web" ? SPDeploymentObjectType.Web : SPDeploymentObjectType.List, element.GetAttribute("Url")));
            }
            EventHandler<SPDeploymentEventArgs> started = Started;
            if (started != null)
                started(this, new SPDeploymentEventArgs(roots));

            using (SPSite site = new SPSite(s.SiteUrl))
            using (SPWeb target = string.IsNullOrEmpty(s.WebUrl) ? site.OpenWeb() : site.OpenWeb(s.WebUrl, false))
            {
                for (int i = 0; i < elements.Count; i++)
                {
                    try
                    {
                        SPWeb web = target;
                        if (!string.IsNullOrEmpty(roots[i].TargetParentUrl))
                            web = site.OpenWeb(roots[i].TargetParentUrl, false);
                        if (elements[i].Name == "Web")
                            ImportWeb(web, elements[i], true);
                        else
                            ImportList(web, elements[i], roots[i].TargetParentUrl);
                    }
                    catch (Exception e)
                    {
                        log.Add("Error: " + roots[i].Type + " " + roots[i].SourceUrl + ": " + e.Message);
                        EventHandler<SPDeploymentErrorEventArgs> handler = Error;
                        if (handler != null)
                            handler(this, new SPDeploymentErrorEventArgs(SPDeploymentErrorType.Error, e.Message, "Check that the target web exists and can be written."));
                    }
                }
            }
            if (!string.IsNullOrEmpty(s.LogFilePath))
                File.WriteAllLines(s.LogFilePath, log.ToArray());
        }

        private void ImportWeb(SPWeb web, XmlElement element, bool isRoot)
        {
            if (isRoot && !string.IsNullOrEmpty(element.GetAttribute("Title")))
                web.Title = element.GetAttribute("Title");
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                    continue;
                if (child.Name == "List")
                {
                    ImportList(web, child, null);
                }
                else if (child.Name == "Web")
                {
                    string url = child.GetAttribute("Url").TrimEnd('/');
                    string leaf = url.Substring(url.LastIndexOf('/') + 1);
                    SPWeb sub = null;
                    foreach (SPWeb existing in web.Webs)
                        if (string.Equals(existing.Name, leaf, StringComparison.OrdinalIgnoreCase))
                            sub = existing;
                    if (sub == null)
                        sub = web.Webs.Add(leaf, child.GetAttribute("Title"), "", 1033, child.GetAttribute("Template"), false, false);
                    ImportWeb(sub, child, false);
                }
            }
            log.Add("Imported web " + element.GetAttribute("Url"));
        }

        private void ImportList(SPWeb web, XmlElement element, string targetUrl)
        {
            string title = element.GetAttribute("Title");
            SPList list = null;
            if (!string.IsNullOrEmpty(targetUrl))
            {
                foreach (SPList l in web.Lists)
                    if (targetUrl.TrimEnd('/').EndsWith("/" + l.RootFolder.Url.Trim('/'), StringComparison.OrdinalIgnoreCase))
                        list = l;
            }
            if (list == null)
                list = web.Lists.TryGetList(title);
            SPListTemplateType template;
            if (!Enum.TryParse(element.GetAttribute("Template"), out template))
                template = SPListTemplateType.GenericList;
            if (list == null)
                list = web.Lists[web.Lists.Add(title, "", element.GetAttribute("Url"), template)];

            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement itemElement = node as XmlElement;
                if (itemElement == null || itemElement.Name != "Item")
                    continue;
                SPListItem item = list.AddItem();
                foreach (XmlNode fieldNode in itemElement.ChildNodes)
                {
                    XmlElement field = fieldNode as XmlElement;
                    if (field == null)
                        continue;
                    string name = field.GetAttribute("Name");
                    if (!list.Fields.ContainsField(name))
                        list.Fields.Add(name, SPFieldType.Text, false);
                    SPField spField = list.Fields.GetFieldByInternalName(name);
                    if (spField.ReadOnlyField || name == "ID")
                        continue;
                    item[name] = field.InnerText;
                }
                item.Update();
            }
            list.Update();
            log.Add("Imported list " + title);
        }

        public void Dispose()
        {
        }
    }
}
