// Stand-in for Revit's API (RevitAPI.dll): the application, which opens model files, and its creation helpers.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using RevitAPI.Model;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application : IDisposable
    {
        private readonly Dictionary<string, DefinitionFile> sharedParameterFiles = new Dictionary<string, DefinitionFile>(StringComparer.OrdinalIgnoreCase);

        // The document the UI shows: the one opened or created last.
        internal Document ActiveDocument;

        public Creation.Application Create { get; } = new Creation.Application();
        public string VersionNumber => "2024";
        public string VersionName => "Autodesk Revit 2024";
        public string SharedParametersFilename { get; set; } = "";

        // Loads a model file in the format of MODEL-FORMAT.md.
        public Document OpenDocumentFile(string fileName)
        {
            ActiveDocument = ModelLoader.Load(this, fileName);
            return ActiveDocument;
        }

        // Null when no shared parameter file is set or the file does not exist, as in Revit.
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
            {
                return null;
            }
            string path = Path.GetFullPath(SharedParametersFilename);
            if (!sharedParameterFiles.TryGetValue(path, out DefinitionFile file))
            {
                file = new DefinitionFile(path);
                sharedParameterFiles[path] = file;
            }
            return file;
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();

        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);

        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }
}
