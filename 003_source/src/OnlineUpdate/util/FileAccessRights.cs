using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace OnlineUpdate.util
{
    // the rights the current user holds on a folder (or file) by its access rules,
    // taken from the rules for the user and the user's groups; a deny rule beats an allow rule
    public class FileAccessRights
    {
        private bool allowRead, denyRead, allowWrite, denyWrite;

        public FileAccessRights(string path)
        {
            FileSystemSecurity security = Directory.Exists(path) ? (FileSystemSecurity)Directory.GetAccessControl(path) : File.GetAccessControl(path);
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                if (!rule.IdentityReference.Equals(user.User) && !user.Groups.Contains(rule.IdentityReference))
                    continue;
                bool deny = rule.AccessControlType == AccessControlType.Deny;
                if (deny ? (rule.FileSystemRights & FileSystemRights.Read) != 0 : (rule.FileSystemRights & FileSystemRights.Read) == FileSystemRights.Read)
                {
                    if (deny) denyRead = true; else allowRead = true;
                }
                if (deny ? (rule.FileSystemRights & FileSystemRights.Write) != 0 : (rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                {
                    if (deny) denyWrite = true; else allowWrite = true;
                }
            }
        }

        public bool canRead()
        {
            return allowRead && !denyRead;
        }

        public bool canWrite()
        {
            return allowWrite && !denyWrite;
        }
    }
}
