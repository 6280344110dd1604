// Stand-in for UnityEngine.UIElements.VisualTreeAsset with a UXML reader (Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public class VisualTreeAsset : ScriptableObject
    {
        XElement m_Uxml;
        string m_Folder;
        readonly Dictionary<string, string> m_TemplatePaths = new Dictionary<string, string>();
        readonly Dictionary<string, VisualTreeAsset> m_Templates = new Dictionary<string, VisualTreeAsset>();

        /// <summary>
        /// Unity imports UXML as an asset; here the file is read with XDocument, which throws on a
        /// missing file or bad XML, and only the Template aliases are recorded, with elements built
        /// later in CloneTree.
        /// </summary>
        public static VisualTreeAsset LoadFromFile(string path)
        {
            VisualTreeAsset asset = CreateInstance<VisualTreeAsset>();
            asset.name = Path.GetFileNameWithoutExtension(path);
            asset.m_Folder = Path.GetDirectoryName(Path.GetFullPath(path));
            asset.m_Uxml = XDocument.Load(path).Root;
            foreach (XElement t in asset.m_Uxml.Elements().Where(x => x.Name.LocalName == "Template"))
            {
                string alias = (string)t.Attribute("name");
                string src = (string)t.Attribute("src") ?? (string)t.Attribute("path");
                if (alias != null && src != null)
                {
                    asset.m_TemplatePaths[alias] = ResolveSource(src, asset.m_Folder);
                }
            }
            return asset;
        }

        public TemplateContainer Instantiate() => CloneTree();

        public TemplateContainer CloneTree()
        {
            TemplateContainer container = new TemplateContainer(name);
            CloneTree(container);
            return container;
        }

        public void CloneTree(VisualElement target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            if (m_Uxml == null)
            {
                return;
            }
            IEnumerable<XElement> nodes = m_Uxml.Name.LocalName == "UXML" ? m_Uxml.Elements() : new[] { m_Uxml };
            foreach (XElement node in nodes)
            {
                target.Add(Build(node));
            }
        }

        //-------------- UXML --------------

        VisualElement Build(XElement node)
        {
            string tag = node.Name.LocalName;
            // Unity applies the style sheet of each Style tag to the enclosing element; here
            // Style, Template and AttributeOverrides tags build nothing, and Add drops the null,
            // so only inline style attributes take effect.
            if (tag == "Template" || tag == "Style" || tag == "AttributeOverrides")
            {
                return null;
            }
            VisualElement element = tag == "Instance" ? Instance(node) : Create(tag);
            foreach (XAttribute a in node.Attributes())
            {
                if (!a.IsNamespaceDeclaration && a.Name.LocalName != "template")
                {
                    SetAttribute(element, a.Name.LocalName, a.Value);
                }
            }
            foreach (XElement child in node.Elements())
            {
                element.Add(Build(child));
            }
            return element;
        }

        static VisualElement Create(string tag)
        {
            // Unity creates elements through registered factories; here a bare tag is looked up by
            // type name in this assembly's UnityEngine.UIElements namespace, a dotted tag also in
            // every loaded assembly, and a tag that finds no concrete type with a parameterless
            // constructor becomes a plain VisualElement.
            Type type = typeof(VisualElement).Assembly.GetType("UnityEngine.UIElements." + tag);
            if (type == null && tag.Contains('.'))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(tag)).FirstOrDefault(t => t != null);
            }
            if (type != null && typeof(VisualElement).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return (VisualElement)Activator.CreateInstance(type);
            }
            return new VisualElement();
        }

        TemplateContainer Instance(XElement node)
        {
            string alias = (string)node.Attribute("template");
            TemplateContainer container = new TemplateContainer(alias);
            VisualTreeAsset template = GetTemplate(alias);
            if (template == null)
            {
                Debug.LogWarning("UXML template '" + alias + "' not found (" + name + ")");
                return container;
            }
            template.CloneTree(container);
            foreach (XElement over in node.Elements().Where(x => x.Name.LocalName == "AttributeOverrides"))
            {
                string elementName = (string)over.Attribute("element-name");
                foreach (VisualElement target in container.Query<VisualElement>(elementName).ToList())
                {
                    foreach (XAttribute a in over.Attributes().Where(x => !x.IsNamespaceDeclaration && x.Name.LocalName != "element-name"))
                    {
                        SetAttribute(target, a.Name.LocalName, a.Value);
                    }
                }
            }
            return container;
        }

        VisualTreeAsset GetTemplate(string alias)
        {
            if (alias == null || !m_TemplatePaths.TryGetValue(alias, out string path))
            {
                return null;
            }
            if (!m_Templates.TryGetValue(alias, out VisualTreeAsset template))
            {
                template = File.Exists(path) ? LoadFromFile(path) : null;
                m_Templates[alias] = template;
            }
            return template;
        }

        // "project://database/Assets/..." and "/Assets/..." are in the project folder; other paths are relative to this
        // file's folder, else to Assets/Resources.
        static string ResolveSource(string src, string folder)
        {
            string s = src;
            int cut = s.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
            {
                s = s.Substring(0, cut);
            }
            s = Uri.UnescapeDataString(s).Replace('\\', '/');
            const string database = "project://database/";
            if (s.StartsWith(database, StringComparison.Ordinal))
            {
                return Path.Combine(EngineHost.ProjectFolder, s.Substring(database.Length));
            }
            if (s.StartsWith("/", StringComparison.Ordinal) || s.StartsWith("Assets/", StringComparison.Ordinal))
            {
                return Path.Combine(EngineHost.ProjectFolder, s.TrimStart('/'));
            }
            string local = Path.GetFullPath(Path.Combine(folder, s));
            if (File.Exists(local))
            {
                return local;
            }
            string resources = Path.Combine(Application.dataPath, "Resources", s);
            return File.Exists(resources) ? resources : (File.Exists(resources + ".uxml") ? resources + ".uxml" : local);
        }

        static void SetAttribute(VisualElement e, string attribute, string value)
        {
            switch (attribute)
            {
                case "name":
                    e.name = value;
                    break;
                case "class":
                    foreach (string c in value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                    {
                        e.AddToClassList(c);
                    }
                    break;
                case "tooltip":
                    e.tooltip = value;
                    break;
                case "view-data-key":
                    e.viewDataKey = value;
                    break;
                case "picking-mode":
                    if (Enum.TryParse(value, true, out PickingMode mode))
                    {
                        e.pickingMode = mode;
                    }
                    break;
                case "focusable":
                    e.focusable = UxmlValues.Bool(value);
                    break;
                case "tabindex":
                    e.tabIndex = UxmlValues.Int(value, e.tabIndex);
                    break;
                case "style":
                    InlineStyleReader.Apply(e.style, value);
                    break;
                // Unity's bindable elements store this value as their binding path; the stub drops
                // it, so no element knows its binding.
                case "binding-path":
                    break;
                default:
                    e.SetUxmlAttribute(attribute, value);
                    break;
            }
        }
    }

    // Reads the inline "style" attribute of a UXML element (the properties IStyle holds).
    internal static class InlineStyleReader
    {
        internal static void Apply(IStyle s, string css)
        {
            foreach (string declaration in css.Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string p = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                string v = declaration.Substring(colon + 1).Trim();
                // Only the properties below are read and any other inline property is skipped
                // without notice, while Unity accepts many more style properties inline.
                switch (p)
                {
                    case "display": s.display = v == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": s.visibility = v == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                    case "position": s.position = v == "absolute" ? Position.Absolute : Position.Relative; break;
                    case "left": s.left = Len(v); break;
                    case "top": s.top = Len(v); break;
                    case "right": s.right = Len(v); break;
                    case "bottom": s.bottom = Len(v); break;
                    case "width": s.width = Len(v); break;
                    case "height": s.height = Len(v); break;
                    case "min-width": s.minWidth = Len(v); break;
                    case "min-height": s.minHeight = Len(v); break;
                    case "max-width": s.maxWidth = Len(v); break;
                    case "max-height": s.maxHeight = Len(v); break;
                    case "margin-left": s.marginLeft = Len(v); break;
                    case "margin-top": s.marginTop = Len(v); break;
                    case "margin-right": s.marginRight = Len(v); break;
                    case "margin-bottom": s.marginBottom = Len(v); break;
                    case "padding-left": s.paddingLeft = Len(v); break;
                    case "padding-top": s.paddingTop = Len(v); break;
                    case "padding-right": s.paddingRight = Len(v); break;
                    case "padding-bottom": s.paddingBottom = Len(v); break;
                    case "margin":
                        StyleLength[] m = Box(v);
                        s.marginTop = m[0];
                        s.marginRight = m[1];
                        s.marginBottom = m[2];
                        s.marginLeft = m[3];
                        break;
                    case "padding":
                        StyleLength[] pad = Box(v);
                        s.paddingTop = pad[0];
                        s.paddingRight = pad[1];
                        s.paddingBottom = pad[2];
                        s.paddingLeft = pad[3];
                        break;
                    case "font-size": s.fontSize = Len(v); break;
                    case "flex-grow": s.flexGrow = Num(v); break;
                    case "flex-shrink": s.flexShrink = Num(v); break;
                    case "opacity": s.opacity = Num(v); break;
                    case "flex-direction":
                        s.flexDirection = v switch
                        {
                            "row" => FlexDirection.Row,
                            "row-reverse" => FlexDirection.RowReverse,
                            "column-reverse" => FlexDirection.ColumnReverse,
                            _ => FlexDirection.Column
                        };
                        break;
                    case "color": s.color = Col(v); break;
                    case "background-color": s.backgroundColor = Col(v); break;
                    case "-unity-background-image-tint-color": s.unityBackgroundImageTintColor = Col(v); break;
                    case "border-color":
                        s.borderLeftColor = s.borderTopColor = s.borderRightColor = s.borderBottomColor = Col(v);
                        break;
                    case "border-width":
                        s.borderLeftWidth = s.borderTopWidth = s.borderRightWidth = s.borderBottomWidth = Num(v);
                        break;
                    case "-unity-background-scale-mode":
                        s.unityBackgroundScaleMode = v switch
                        {
                            "stretch-to-fill" => ScaleMode.StretchToFill,
                            "scale-and-crop" => ScaleMode.ScaleAndCrop,
                            _ => ScaleMode.ScaleToFit
                        };
                        break;
                }
            }
        }

        static StyleLength Len(string v)
        {
            if (v == "auto")
            {
                return StyleKeyword.Auto;
            }
            if (v.EndsWith("%", StringComparison.Ordinal))
            {
                return new Length(Num(v.TrimEnd('%')), LengthUnit.Percent);
            }
            return new Length(Num(v.EndsWith("px", StringComparison.Ordinal) ? v.Substring(0, v.Length - 2) : v));
        }

        // CSS box shorthand: 1 to 4 lengths for top, right, bottom, left.
        static StyleLength[] Box(string v)
        {
            string[] p = v.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0)
            {
                p = new[] { "0" };
            }
            string right = p.Length > 1 ? p[1] : p[0];
            return new[] { Len(p[0]), Len(right), Len(p.Length > 2 ? p[2] : p[0]), Len(p.Length > 3 ? p[3] : right) };
        }

        static float Num(string v) => UxmlValues.Float(v.Trim(), 0f);

        static Color Col(string v)
        {
            v = v.Trim().ToLowerInvariant();
            if (v.StartsWith("#", StringComparison.Ordinal))
            {
                string h = v.Substring(1);
                if (h.Length == 3 || h.Length == 4)
                {
                    h = string.Concat(h.Select(c => new string(c, 2)));
                }
                float Byte(int i) => i + 2 <= h.Length ? int.Parse(h.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
                return new Color(Byte(0), Byte(2), Byte(4), Byte(6));
            }
            if (v.StartsWith("rgb", StringComparison.Ordinal))
            {
                string[] parts = v.Substring(v.IndexOf('(') + 1).TrimEnd(')').Split(',');
                float c(int i) => Num(parts[i]) / 255f;
                return new Color(c(0), c(1), c(2), parts.Length > 3 ? Num(parts[3]) : 1f);
            }
            // Any color name other than these gives black, while USS accepts the full CSS set of
            // named colors.
            return v switch
            {
                "white" => Color.white,
                "red" => Color.red,
                "green" => Color.green,
                "blue" => Color.blue,
                "yellow" => Color.yellow,
                "clear" or "transparent" => Color.clear,
                _ => Color.black
            };
        }
    }
}
