/*
 * Runs two Add-in Express modules inside Excel: a COM add-in module and an XLL module. Each module
 * hands its setup to the shared VelneBexConfigurator singleton. The COM module passes itself to
 * the configurator just before its ribbon is built. The XLL module does the same when it
 * initializes, and it also asks the configurator for its XLL container type. Both modules hold a
 * component container that InitializeComponent creates and Dispose releases.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Mimebex.PO.ADX;

namespace Mimebex.PO.Addin
{

    [System.Runtime.InteropServices.GuidAttribute("B66CE4F9-CE91-4741-B0DB-8210DBB8E51D")]
    [System.Runtime.InteropServices.ProgId("Mimebex_PO_Addins.AddinModule")]
    public class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        private IContainer components;

        public AddinModule()
            : base()
        {
            // Visual styles are enabled before InitializeComponent runs, so that forms and
            // controls created later pick them up.
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
            // Configuration is deferred to the ribbon-creation event, so the configurator receives
            // a fully constructed module rather than one still inside its constructor.
            OnRibbonBeforeCreate +=
                    new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(AddinModule_OnRibbonBeforeCreate);
        }

        private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
        {
            VelneBexConfigurator.Instance.ConfigureAddinModule(this);
        }

        public override IContainer GetContainer()
        {

            // Normally returns the container created in InitializeComponent, and creates one if it
            // is asked for earlier, so callers never get null.
            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }
            return components;
        }

        /// <summary>
        /// Runs when the assembly is registered for COM and lets the base library write the
        /// add-in's registration for this type.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void AddinRegister(System.Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXRegister(t);
        }

        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void AddinUnregister(System.Type t)
        {
            AddinExpress.MSO.ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        public static AddinModule CurrentInstance
        {
            get
            {
                // Yields null when the current base instance is not an AddinModule.
                return AddinExpress.MSO.ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// Null when the host object is not Excel's _Application, because 'as' returns null on a
        /// type mismatch.
        /// </summary>
        public _Application ExcelApp => HostApplication as _Application;

        protected override void Dispose(bool disposing)
        {
            // The container is released only on explicit disposal; the finalizer path, where
            // disposing is false, leaves it alone.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AddinName = "VelneBex";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public class XLLModule : AddinExpress.MSO.ADXXLLModule
    {
        private System.ComponentModel.IContainer components;

        public XLLModule() : base()
        {
            InitializeComponent();
            OnInitialize += new System.EventHandler(XLLModule_OnInitialize);
        }

        private void XLLModule_OnInitialize(object sender, System.EventArgs e)
        {
             // Configuration is done by the shared configurator, as in AddinModule.
             VelneBexConfigurator.Instance.ConfigureAdxXllModule(this);
        }

        protected override Type GetXLLContainerType()
        {
            // The configurator alone decides which type the base module uses as its XLL container.
            return VelneBexConfigurator.Instance.GetXllContainerType();
        }

        internal static class XLLContainer
        {
            /// <summary>
            /// Gives the same result as CurrentInstance, and is null when the current module is not
            /// an XLLModule.
            /// </summary>
            internal static XLLModule Module
            {
                get
                {
                    return AddinExpress.MSO.ADXXLLModule.CurrentInstance as XLLModule;
                }
            }
        }


        public override System.ComponentModel.IContainer GetContainer()
        {

            if (components == null)
            {
                components = new System.ComponentModel.Container();
            }
            return components;
        }

        [System.Runtime.InteropServices.ComRegisterFunction()]
        public static void RegisterXLL(System.Type t)
        {
            AddinExpress.MSO.ADXXLLModule.RegisterXLLInternal(t);
        }

        [System.Runtime.InteropServices.ComUnregisterFunction()]
        public static void UnregisterXLL(System.Type t)
        {
            AddinExpress.MSO.ADXXLLModule.UnregisterXLLInternal(t);
        }

        public static XLLModule CurrentInstance
        {
            get
            {
                return AddinExpress.MSO.ADXXLLModule.CurrentInstance as XLLModule;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Add-in Express automatic code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

    #endregion
}
}
