// Stand-in for the vendor's control library (STHControls / VALLATECControlsR3X_1_0_0), which is not in the repository:
// the resources (build action Resource) of the assembly that holds the owner (an object or a Type).
using System;
using System.IO;
using System.Resources;

namespace STHControls.util
{
    public static class ResourceUtil
    {
        /// <summary>pack://application:,,,/ASSEMBLY;component/PATH for a resource of the owner's assembly.</summary>
        public static Uri getResourceURI(object owner, string path)
        {
            return new Uri("pack://application:,,,/" + ownerType(owner).Assembly.GetName().Name + ";component/" + path.Replace('\\', '/'));
        }

        /// <summary>The text of a resource of the owner's assembly (read from its ASSEMBLY.g.resources, as WPF stores them).</summary>
        public static string getStringResource(object owner, string path)
        {
            var assembly = ownerType(owner).Assembly;
            var resources = new ResourceManager(assembly.GetName().Name + ".g", assembly);
            using (Stream stream = resources.GetStream(path.Replace('\\', '/').ToLowerInvariant()))
            {
                if (stream == null)
                    throw new FileNotFoundException("resource not found: " + path);
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        private static Type ownerType(object owner)
        {
            return owner as Type ?? owner.GetType();
        }
    }
}
