/*
 * BepInEx entry point that builds settings from the plugin config, creates a host object that
 * survives scene loads and carries the FirstPersonService component, and initializes that
 * component. OnDestroy shuts the service down and destroys the host.
 */
using BepInEx;
using UnityEngine;

namespace Alranix.FirstPerson
{
    [BepInPlugin(Identifier, "Alranix First Person", "0.1.1")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Identifier = "alranix.graveyardkeeper2.firstperson";
        private FirstPersonService service;
        private GameObject serviceHost;

        private void Awake()
        {
            try
            {
                ViewSettings settings = new ViewSettings(this.Config);
                this.serviceHost = new GameObject("Alranix First Person");
                Object.DontDestroyOnLoad(this.serviceHost);
                this.service = this.serviceHost.AddComponent<FirstPersonService>();
                this.service.Initialize(settings, this.Logger);
            }
            catch
            {
                // If any step throws, the half-made host is destroyed and both fields are cleared
                // before rethrowing, so OnDestroy later finds nothing to shut down.
                if (this.serviceHost != null)
                    Object.Destroy(this.serviceHost);
                this.service = null;
                this.serviceHost = null;
                throw;
            }
        }

        private void OnDestroy()
        {
            if (this.service != null)
                this.service.Shutdown();
            if (this.serviceHost != null)
                Object.Destroy(this.serviceHost);
        }
    }
}
