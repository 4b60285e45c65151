using Microsoft.Practices.Composite.Modularity;

namespace IPhoneRecovery.DecryptBackupModule
{
    /// <summary>
    /// The bootstrapper registers EncryptedBackupMainWindow itself; the password page and its view
    /// model are resolved when the window first shows it.
    /// </summary>
    public class DecryptBackupModule : IModule
    {
        #region IModule Members

        public void Initialize()
        {
        }

        #endregion
    }
}
