/*
 * Windows service shell named Service1 whose start and stop handlers do nothing;
 * InitializeComponent creates the component container that Dispose releases.
 */
using System.ComponentModel;
using System.ServiceProcess;

namespace Talrodex.Core
{
    public class Service : ServiceBase
    {
        private System.ComponentModel.IContainer components = null;

        public Service()
        {
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
        }

        protected override void OnStop()
        {
        }

        /// <summary>
        /// Releases the container only on explicit disposal, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
