/*
 * Hooks COM registration into installer-driven setup. Committing an install registers this
 * assembly's COM server, and both rollback and uninstall unregister it. The overrides do not call
 * the base Installer steps; each one only does the registration work.
 */
using ORiN2.ManagedCaoProvBase;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;

namespace CaoProv.Google.CloudPubSub
{
    [RunInstaller(true)]
    public class ProviderInstaller : Installer
    {
        public override void Commit(IDictionary stateSaver)
        {
            CaoManagedProvControllerBase.RegisterComServer(Assembly.GetExecutingAssembly());
        }

        public override void Rollback(IDictionary savedState)
        {
            CaoManagedProvControllerBase.UnregisterComServer(Assembly.GetExecutingAssembly());
        }

        public override void Uninstall(IDictionary savedState)
        {
            CaoManagedProvControllerBase.UnregisterComServer(Assembly.GetExecutingAssembly());
        }
    }
}
