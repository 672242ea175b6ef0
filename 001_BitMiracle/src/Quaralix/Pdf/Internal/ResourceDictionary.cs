/*
 * Wraps a PDF resource dictionary together with two other dictionaries: the one it belongs to (the
 * parent) and the one where the Resources entry was found (the container). It offers lookup,
 * enumeration and naming for fonts, XObjects, patterns, color spaces, graphics states, shadings
 * and marked-content properties, and resolves entries through the ICore provider. Every write goes
 * through addObjectTo or removeObjectFrom, which call addToParent first. If the resources came
 * from a container other than the parent, they are replaced by a local copy, and that copy is
 * stored as the parent's Resources. New names come from GetFreeResourceName, and several add
 * methods return the existing name when the object is already present.
 */
using System.Collections.Generic;
using System.Globalization;

using BitMiracle.Quaralix.Pdf.Internal.Objects;

namespace BitMiracle.Quaralix.Pdf.Internal
{
    internal sealed class ResourceDictionary
    {
        /// <summary>
        /// m_parent receives the Resources entry on writes, and m_container is where the resources
        /// were read from. When both are the same dictionary, no local copy is made before a write.
        /// </summary>
        private PdfDictionaryImpl m_parent;
        private PdfDictionaryImpl m_container;
        private PdfDictionaryImpl m_dictionary;
        private static readonly LogWrapper Log = new LogWrapper("ResourceDictionary");

        public ResourceDictionary(PdfDictionaryImpl parent, PdfDictionaryImpl container, PdfDictionaryImpl dict)
        {
            // A missing dictionary becomes an empty one. It is not stored in the parent yet; that
            // happens on the first write or an explicit addToParent.
            if (dict == null)
                dict = new PdfDictionaryImpl();

            m_container = container;
            m_parent = parent;
            m_dictionary = dict;
        }

        public ResourceDictionary(PdfDictionaryImpl parent, ResourceDictionary other, CopiedIndirectObjects copiedObjects)
        {
            // Setting the container to the parent makes makeResourcesLocal leave the copy alone,
            // so the copied dictionary itself is attached to the new parent right away.
            m_container = parent;
            m_parent = parent;
            m_dictionary = copiedObjects.GetOrCopy(other.m_dictionary);
            addToParent();
        }

        public bool ContainsMarkedContentMapping
        {
            get
            {
                return m_dictionary.ContainsItem("Properties");
            }
        }

        public static ResourceDictionary Create(ICore provider, PdfDictionaryImpl dict)
        {
            // The container may be a dictionary other than dict; keeping both lets a later write
            // detect that the resources are not dict's own. Null is returned when no container is
            // found or its Resources entry does not resolve to a dictionary.
            PdfDictionaryImpl container = ObjectUtils.GetInheritableItemContainer(provider, dict, "Resources");
            if (container == null)
                return null;

            PdfDictionaryImpl res = provider.GetDictionary(container["Resources"]);
            if (res == null)
                return null;

            return new ResourceDictionary(dict, container, res);
        }

        public static ResourceDictionary CreateWithProcSet(PdfDictionaryImpl parent)
        {
            // Parent and container are the same here, so the new empty dictionary is attached as
            // is, and the ProcSet array added below ends up in the parent's Resources.
            ResourceDictionary result = new ResourceDictionary(parent, parent, null);
            result.addToParent();

            PdfArrayImpl procset = new PdfArrayImpl();
            procset.AddName("PDF");
            procset.AddName("Text");
            procset.AddName("ImageB");
            procset.AddName("ImageC");
            procset.AddName("ImageI");
            result.m_dictionary.Add("ProcSet", procset);
            return result;
        }

        public static string GetFreeResourceName(PdfDictionaryImpl resources, string format, int numberBefore)
        {
            // The number is increased before the first format, so the first candidate uses
            // numberBefore + 1. With format "X{0}" and 0, it tries X1, then X2 while X1 exists. A
            // null resources dictionary accepts the first candidate.
            int number = numberBefore;
            string candidate;
            do
            {
                candidate = string.Format(CultureInfo.InvariantCulture, format, ++number);
            }
            while (resources != null && resources.ContainsItem(candidate));

            return candidate;
        }

        public PdfDictionaryImpl GetExtGState(ICore provider, string name)
        {
            PdfDictionaryImpl states = getExtGStates(provider);
            if (states == null)
                return null;

            return provider.GetDictionary(states[name]);
        }

        public IEnumerable<PdfDictionaryImpl> EnumerateExtGStates(ICore provider)
        {
            return enumerateDictionaries<PdfDictionaryImpl>(provider, "ExtGState");
        }

        public string AddExtGState(ICore provider, PdfDictionaryImpl state)
        {
            PdfDictionaryImpl states = getExtGStates(provider);
            // Starting at -1 makes the first graphics state name GS0, while the other resource
            // kinds start at 1.
            string name = GetFreeResourceName(states, "GS{0}", -1);
            addObjectTo(provider, "ExtGState", name, state);
            return name;
        }

        public string GetXObjectName(ICore provider, PdfDictionaryImpl xobj)
        {
            PdfDictionaryImpl xobjects = getXObjects(provider);
            if (xobjects == null)
                return null;

            // FindKeyFor finds the entry whose value is this object. An empty key is turned into
            // null, so callers only need to test for null.
            string key = xobjects.FindKeyFor(xobj);
            if (string.IsNullOrEmpty(key))
                return null;

            return key;
        }

        public PdfStreamImpl GetXObjectStream(ICore provider, string name)
        {
            PdfDictionaryImpl xobjects = getXObjects(provider);
            if (xobjects == null)
                return null;

            PdfObjectImpl xobj = xobjects[name];
            return provider.GetStream(xobj);
        }

        public IEnumerable<PdfStreamImpl> EnumerateXObjects(ICore provider)
        {
            return enumerateDictionaries<PdfStreamImpl>(provider, "XObject");
        }

        public string AddXObject(ICore provider, PdfDictionaryImpl xobject)
        {
            // Adding an XObject that is already listed returns its present name and adds no second
            // entry.
            string existingName = GetXObjectName(provider, xobject);
            if (!string.IsNullOrEmpty(existingName))
                return existingName;

            string name = GetFreeResourceName(getXObjects(provider), "X{0}", 0);
            addObjectTo(provider, "XObject", name, xobject);
            return name;
        }

        public void RemoveXObject(ICore provider, string name)
        {
            PdfDictionaryImpl xobjects = getXObjects(provider);
            if (xobjects == null)
                return;

            // Returns without changing anything when the name is absent, so removeObjectFrom, and
            // the local copy it may make, runs only when there is something to remove.
            if (!xobjects.ContainsItem(name))
                return;

            removeObjectFrom(provider, "XObject", name);
        }

        public string AddPattern(ICore provider, PdfDictionaryImpl pattern)
        {
            string name = null;
            PdfDictionaryImpl patterns = getPatterns(provider);
            // Reuses an existing name the same way AddXObject does, but inline. With no Pattern
            // dictionary the name stays null, and P1 is chosen below.
            if (patterns != null)
                name = patterns.FindKeyFor(pattern);

            if (!string.IsNullOrEmpty(name))
                return name;

            name = GetFreeResourceName(patterns, "P{0}", 0);
            addObjectTo(provider, "Pattern", name, pattern);
            return name;
        }

        public PdfObjectImpl GetPattern(ICore provider, string name)
        {
            PdfDictionaryImpl patterns = getPatterns(provider);
            if (patterns == null)
                return null;

            return patterns[name];
        }

        public IEnumerable<PdfDictionaryImpl> EnumeratePatterns(ICore provider)
        {
            return enumerateDictionaries<PdfDictionaryImpl>(provider, "Pattern");
        }

        public PdfDictionaryImpl GetShading(ICore provider, string name)
        {
            PdfDictionaryImpl shadings = getShadings(provider);
            if (shadings == null)
                return null;

            return provider.GetDictionary(shadings[name]);
        }

        public PdfObjectImpl GetColorspace(ICore provider, string name)
        {
            PdfDictionaryImpl dict = GetColorSpaces(provider);
            if (dict == null)
                return null;

            return dict[name];
        }

        public PdfDictionaryImpl GetColorSpaces(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["ColorSpace"]);
        }

        public string AddColorSpace(ICore provider, PdfArrayImpl colorspace)
        {
            string existingName = null;
            PdfDictionaryImpl colorspaces = GetColorSpaces(provider);
            if (colorspaces != null)
            {
                // Color space arrays are compared by their ToString text after indirect entries
                // are resolved. The loop does not stop at a match, so when several names hold
                // equal arrays, the last one in key order is returned.
                foreach (string name in colorspaces.Keys)
                {
                    PdfArrayImpl cs = provider.GetDirectObject(colorspaces[name]) as PdfArrayImpl;
                    if (cs != null && cs.ToString() == colorspace.ToString())
                        existingName = name;
                }
            }

            if (!string.IsNullOrEmpty(existingName))
                return existingName;

            string name2 = GetFreeResourceName(colorspaces, "C{0}", 0);
            return addObjectTo(provider, "ColorSpace", name2, colorspace);
        }

        public PdfDictionaryImpl GetFont(ICore provider, string name)
        {
            PdfDictionaryImpl fonts = getFonts(provider);
            if (fonts == null)
                return null;

            PdfObjectImpl fo = fonts[name];
            return provider.GetDictionary(fo);
        }

        public string GetOptionalContentName(ICore provider, string resourceName)
        {
            PdfDictionaryImpl properties = getMarkedContentProperties(provider);
            if (properties == null)
                return null;

            PdfObjectImpl mc = properties[resourceName];
            PdfDictionaryImpl d = provider.GetDictionary(mc);
            if (d == null)
                return null;

            PdfObjectImpl nameObject = d["Name"];
            return nameObject != null ? nameObject.ToString() : null;
        }

        public string GetFontName(ICore provider, PdfDictionaryImpl fontDictionary)
        {
            PdfDictionaryImpl fonts = getFonts(provider);
            if (fonts == null)
                return null;

            string key = fonts.FindKeyFor(fontDictionary);
            if (string.IsNullOrEmpty(key))
                return null;

            return key;
        }

        public string AddFont(ICore provider, PdfDictionaryImpl fontDictionary, string desirableFontName)
        {
            PdfDictionaryImpl fonts = getFonts(provider);
            // The requested name is used only if no font is stored under it. Otherwise the font
            // gets the first free F-number, for example F3 when F1 and F2 are taken and F3 is not.
            if (desirableFontName != null)
            {
                if (fonts == null || fonts[desirableFontName] == null)
                    return addObjectTo(provider, "Font", desirableFontName, fontDictionary);
            }

            string name = GetFreeResourceName(fonts, "F{0}", 0);
            return addObjectTo(provider, "Font", name, fontDictionary);
        }

        public PdfDictionaryImpl getFonts(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["Font"]);
        }

        public IEnumerable<PdfDictionaryImpl> EnumerateFonts(ICore provider)
        {
            return enumerateDictionaries<PdfDictionaryImpl>(provider, "Font");
        }

        /// <summary>
        /// As an iterator, this does no lookup until the result is enumerated. Entries that do not
        /// resolve to T are logged as warnings and left out of the results.
        /// </summary>
        private IEnumerable<T> enumerateDictionaries<T>(ICore provider, string resourceName)
            where T : PdfDictionaryImpl
        {
            PdfDictionaryImpl resource = provider.GetDictionary(m_dictionary[resourceName]);
            if (resource == null)
                yield break;

            foreach (PdfObjectImpl objectReference in resource.Values)
            {
                T resolvedObject = provider.GetObject<T>(objectReference);
                if (resolvedObject != null)
                    yield return resolvedObject;
                else
                {
                    bool isStream = typeof(T) == typeof(PdfStreamImpl);
                    Log.Warn(objectReference, "Found {0} resource that is not a {1} object", resourceName, isStream ? "stream" : "dictionary");
                }
            }
        }

        private PdfDictionaryImpl getXObjects(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["XObject"]);
        }

        private PdfDictionaryImpl getExtGStates(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["ExtGState"]);
        }

        private PdfDictionaryImpl getPatterns(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["Pattern"]);
        }

        private PdfDictionaryImpl getShadings(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["Shading"]);
        }

        private PdfDictionaryImpl getMarkedContentProperties(ICore provider)
        {
            return provider.GetDictionary(m_dictionary["Properties"]);
        }
       
        private void addToParent()
        {
            // makeResourcesLocal runs before the Add, so the parent receives the local copy rather
            // than the container's dictionary.
            makeResourcesLocal();
            m_parent.Add("Resources", m_dictionary);
        }

        private void removeObjectFrom(ICore provider, string subDictionaryName, string name)
        {
            addToParent();
            PdfDictionaryImpl ext = provider.GetDictionary(m_dictionary[subDictionaryName]);
            if (ext == null)
                return;

            ext.RemoveItem(name);
            // A sub-dictionary emptied by the removal, such as XObject, is removed from the
            // resources as a whole.
            if (ext.Count == 0)
                m_dictionary.RemoveItem(subDictionaryName);
        }

        private string addObjectTo(ICore provider, string subDictionaryName, string name, PdfObjectImpl obj)
        {
            addToParent();
            PdfDictionaryImpl ext = provider.GetDictionary(m_dictionary[subDictionaryName]);
            // The sub-dictionary is created on first use, so adding the first font to resources
            // that have no Font entry still works.
            if (ext == null)
            {
                ext = new PdfDictionaryImpl();
                m_dictionary.Add(subDictionaryName, ext);
            }

            ext.Add(name, obj);
            return name;
        }

        private void makeResourcesLocal()
        {
            // Resources that already belong to the parent are edited in place.
            if (m_container == m_parent)
                return;

            // Builds a new top-level dictionary, one level deep. Each sub-dictionary becomes a new
            // dictionary built from it through Add, each array becomes a new array holding the
            // same items, and any other value is reused as it is.
            PdfDictionaryImpl newDict = new PdfDictionaryImpl();
            foreach (string key in m_dictionary.Keys)
            {
                PdfObjectImpl item = m_dictionary[key];
                if (item.IsDictionary)
                {
                    PdfDictionaryImpl subDict = (PdfDictionaryImpl)item;
                    PdfDictionaryImpl newSubDict = new PdfDictionaryImpl();
                    newSubDict.Add(subDict);
                    newDict.Add(key, newSubDict);
                }
                else if (item.IsArray)
                {
                    PdfArrayImpl subArray = (PdfArrayImpl)item;
                    PdfArrayImpl newSubArray = new PdfArrayImpl();
                    for (int i = 0; i < subArray.Count; ++i)
                        newSubArray.Add(subArray[i]);

                    newDict.Add(key, newSubArray);
                }
                else
                {
                    newDict.Add(key, item);
                }
            }

            m_dictionary = newDict;
        }
    }
}
