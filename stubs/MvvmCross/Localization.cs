// Stand-in for MvvmCross (not served): text lookup for view models and bindings, and the JSON
// text provider builder that the app extends.
using System;
using System.Collections.Generic;
using MvvmCross.Localization;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
        string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs);
        bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name);
        bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name, params object[] formatArgs);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
        string GetText(string entryKey, params object[] args);
    }

    /// <summary>Looks texts up under one namespace and type key in the registered text provider.</summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public virtual string GetText(string entryKey)
        {
            return Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(_namespaceName, _typeName, entryKey);
        }

        public virtual string GetText(string entryKey, params object[] args)
        {
            return Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(_namespaceName, _typeName, entryKey, args);
        }
    }
}

namespace MvvmCross.Plugin.JsonLocalization
{
    public interface IMvxJsonDictionaryTextLoader
    {
        void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath);
    }

    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }
        void LoadResources(string whichLocalizationFolder);
    }

    /// <summary>Base of a provider that loads its texts from JSON dictionaries.</summary>
    public abstract class MvxJsonDictionaryTextProvider : IMvxTextProvider, IMvxJsonDictionaryTextLoader
    {
        public abstract string GetText(string namespaceKey, string typeKey, string name);
        public abstract string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs);
        public abstract bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name);
        public abstract bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name, params object[] formatArgs);
        public abstract void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath);
    }

    /// <summary>
    /// Loads the resource file of each type key into the text loader; the texts of the current
    /// language are loaded when the builder is made.
    /// </summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        protected readonly string _generalNamespaceKey;
        protected readonly string _rootFolderForResources;
        protected readonly IMvxJsonDictionaryTextLoader _textLoader;

        /// <summary>
        /// MvvmCross's two-argument constructor supplies its own JSON text provider that loads from
        /// content files; this stub passes null for both loader and provider, so TextProvider stays
        /// null and the LoadResources call in the constructor has no loader to hand any resource
        /// file to.
        /// </summary>
        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources)
            : this(generalNamespaceKey, rootFolderForResources, null, null)
        {
        }

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources, MvxJsonDictionaryTextProvider provider)
            : this(generalNamespaceKey, rootFolderForResources, provider, provider)
        {
        }

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources, IMvxJsonDictionaryTextLoader textLoader, IMvxTextProvider textProvider)
        {
            _generalNamespaceKey = generalNamespaceKey;
            _rootFolderForResources = rootFolderForResources;
            _textLoader = textLoader;
            TextProvider = textProvider;
            LoadResources(string.Empty);
        }

        public IMvxTextProvider TextProvider { get; }

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public virtual void LoadResources(string whichLocalizationFolder)
        {
            foreach (var kvp in ResourceFiles)
                _textLoader.LoadJsonFromResource(_generalNamespaceKey, kvp.Key, GetResourceFilePath(whichLocalizationFolder, kvp.Value));
        }

        protected virtual string GetResourceFilePath(string whichLocalizationFolder, string whichFile)
        {
            return string.IsNullOrEmpty(whichLocalizationFolder)
                ? $"{_rootFolderForResources}/{whichFile}.json"
                : $"{_rootFolderForResources}/{whichLocalizationFolder}/{whichFile}.json";
        }
    }
}
