/*
 * Hosts an Excel ribbon tab that shows the assembly version and two toggle buttons whose pressed
 * state is kept in two stores, the registry and a settings file. Before the ribbon is created, the
 * handler builds one RegistrySettings and one FileSettings, shows each store's location and the
 * value read for its button, and sets that button. Each toggle click writes its button's state
 * into both stores, and the save button writes each store that is dirty and allowed to save.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;

namespace TestAddinForOfficeFromStore
{
    [ProgId("TestAddinForOfficeFromStore.AddinModule")]
    [Guid("AF0F9492-7E8F-4E2F-B647-BCE2F1D0567A")]
    public class AddinModule : ADXAddinModule
    {	
        /// <summary>
        /// Both settings fields stay null until AddinModule_OnRibbonBeforeCreate assigns them, and
        /// every click handler dereferences them, so that handler must run first.
        /// </summary>
        private RegistrySettings settingsFromRegistry = null;
        private FileSettings settingsFromFile = null;

        public AddinModule()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();
        }
        // required for key designer support
        System.ComponentModel.IContainer components;
        /// <summary>
        /// Creates a container on first request; InitializeComponent also assigns a fresh one, and
        /// Dispose disposes whichever is held last.
        /// </summary>
        public override System.ComponentModel.IContainer GetContainer()
        {
            if (components == null)
                components = new System.ComponentModel.Container();
            return components;
        }
        [ComRegisterFunctionAttribute()]
        public static void AddinRegister(Type t)
        {
            ADXRegister(t);
        }
        [ComUnregisterFunctionAttribute()]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }
		public override void UninstallControls()
        {
            base.UninstallControls();
        }
        public static new AddinModule CurrentInstance
        {
            get
            {
                // The as cast yields null when the instance held by Add-in Express is not an
                // AddinModule.
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }
        public Microsoft.Office.Interop.Excel._Application ExcelApp
        {
			get
			{
				// Null whenever the host is not an Excel _Application, because the cast uses as.
				return base.HostApplication as Microsoft.Office.Interop.Excel._Application;
			}
        }

        private void AddinModule_OnRibbonBeforeCreate(object sender, string ribbonId)
		{
            // Print out version
            labelVersion.Caption = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // Read button value from registry
            settingsFromRegistry = new RegistrySettings();
            // RawValue never throws and returns "(missing)" or "(null)" for absent entries, so the
            // label can always show the stored text; this group shows only Button1 although both
            // buttons are written to both stores.
            string rawValue = settingsFromRegistry.RawValue("Button1");
            // The indexer throws for any stored text other than "0", "1" or empty; such a state is
            // shown as it was stored and taken as not pressed, so the handler still goes on to set
            // every label and button and to create the file settings.
            bool buttonValue = false;
            try { buttonValue = settingsFromRegistry["Button1"]; } catch (Exception) { }
            // Holds the key path, or a not-found message when the key is absent.
            label1Path.Caption = settingsFromRegistry.Source;
            label1Read.Caption = "The button state obtained from settings is '" + rawValue + "'; it is interpreted as '"
                                + (buttonValue ? "(pressed)" : "(not pressed)") + "'";
            button1.Pressed = buttonValue;

            // Read button value from file
            settingsFromFile = new FileSettings();
            rawValue = settingsFromFile.RawValue("Button2");
            // Reset so that a throwing file indexer leaves Button2 unpressed instead of keeping
            // the result read for Button1.
            buttonValue = false;
            try { buttonValue = settingsFromFile["Button2"]; } catch (Exception) { }
            label2Path.Caption = settingsFromFile.Source;
            label2Read.Caption = "The button state obtained from settings is '" + rawValue + "'; it is interpreted as '"
                + (buttonValue ? "(pressed)" : "(not pressed)") + "'";
            button2.Pressed = buttonValue;
        }

        /// <summary>
        /// Store the pressed state of the relevant button in the registry and the settings file.
        /// </summary>
        private void button1_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            // Each indexer write marks its store dirty even when the state is unchanged, and that
            // flag is what the save button tests.
            settingsFromRegistry["Button1"] = pressed;
            settingsFromFile["Button1"] = pressed;
        }

        /// <summary>
        /// Store the pressed state of the relevant button in the registry and the settings file.
        /// </summary>
        private void button2_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            settingsFromRegistry["Button2"] = pressed;
            settingsFromFile["Button2"] = pressed;
        }

        /// <summary>
        /// Save the button values to the registry and the settings file.
        /// </summary>
        private void buttonSaveSettings_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            // A store whose key or file was missing or unreadable has CanSave false and is skipped
            // without a message. Both Save methods show their own message and rethrow, so a failed
            // save also shows this catch's message. The file store is still tried after a failed
            // registry save.
            if ((settingsFromRegistry.Dirty) && (settingsFromRegistry.CanSave))
            {
                try
                {
                    settingsFromRegistry.Save();
                    MessageBox.Show("Settings saved to the registry!");
                }
                catch (Exception err)
                {
                    MessageBox.Show("Error while saving settingsFromRegistry: " + err.Message);
                }
            }
            if ((settingsFromFile.Dirty) && (settingsFromFile.CanSave))
            {
                try
                {
                    settingsFromFile.Save();
                    MessageBox.Show("Settings saved to the file!");
                }
                catch (Exception err)
                {
                    MessageBox.Show("Error while saving settingsFromFile: " + err.Message);
                }
            }
        }
        #region Add-in Express automatic code


        // Required by Add-in Express - do not modify
        // the method body represents the module designer host

        private ADXRibbonTab adxRibbonTab1;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonLabel labelVersion;
        private ADXRibbonGroup adxRibbonGroup2;
        private ADXRibbonLabel label1Read;
        private ADXRibbonButton button1;
        private ADXRibbonGroup adxRibbonGroup3;
        private ADXRibbonLabel label2Read;
        private ADXRibbonButton button2;
        private TextBox textBox1;
        private ADXRibbonLabel label1Path;
        private ADXRibbonLabel label2Path;
        private ADXRibbonButton buttonSaveSettings;

        /// <summary>
        /// The ribbon controls are created with the components container, so disposing it also
        /// disposes them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one Excel-workbook tab with an Information group holding the version label and
        /// save button, plus a registry group and a file group, each with a path label, a value
        /// label and a toggle button, and wires the handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.adxRibbonTab1 = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.labelVersion = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.buttonSaveSettings = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroup2 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.label1Path = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.label1Read = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.button1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonGroup3 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.label2Path = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.label2Read = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.button2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.textBox1 = new System.Windows.Forms.TextBox();
            // 
            // adxRibbonTab1
            // 
            this.adxRibbonTab1.Caption = "TestAddinForOfficeFromStore";
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup2);
            this.adxRibbonTab1.Controls.Add(this.adxRibbonGroup3);
            this.adxRibbonTab1.Id = "adxRibbonTab_25978d2dfc75439eabc08bceae49320c";
            this.adxRibbonTab1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "Information";
            this.adxRibbonGroup1.Controls.Add(this.labelVersion);
            this.adxRibbonGroup1.Controls.Add(this.buttonSaveSettings);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_2f7109fcaac24f0a98e8396eaf414363";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // labelVersion
            // 
            this.labelVersion.Caption = "Version: ";
            this.labelVersion.Id = "adxRibbonLabel_991b2c1cca92479fa339dd68cdfd5b25";
            this.labelVersion.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // buttonSaveSettings
            // 
            this.buttonSaveSettings.Caption = "Save settings";
            this.buttonSaveSettings.Id = "adxRibbonButton_c8e78e7026174a7ea06939f5258b35b2";
            this.buttonSaveSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.buttonSaveSettings.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.buttonSaveSettings.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.buttonSaveSettings_OnClick);
            // 
            // adxRibbonGroup2
            // 
            this.adxRibbonGroup2.Caption = "Settings in the registry";
            this.adxRibbonGroup2.Controls.Add(this.label1Path);
            this.adxRibbonGroup2.Controls.Add(this.label1Read);
            this.adxRibbonGroup2.Controls.Add(this.button1);
            this.adxRibbonGroup2.Id = "adxRibbonGroup_b9f4ca58ed144256bf3f3bc89941a539";
            this.adxRibbonGroup2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // label1Path
            // 
            this.label1Path.Caption = "Path:";
            this.label1Path.Id = "adxRibbonLabel_393cbf2b0c9146928d744ff7a31e7a31";
            this.label1Path.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // label1Read
            // 
            this.label1Read.Caption = "Value read:";
            this.label1Read.Id = "adxRibbonLabel_d9e59296097d42d19642d0a0c9584b10";
            this.label1Read.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // button1
            // 
            this.button1.Caption = "Toggle Button1";
            this.button1.Id = "adxRibbonButton_96b7293902e94a2891a8bcc5d308d868";
            this.button1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.button1.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.button1.ToggleButton = true;
            this.button1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.button1_OnClick);
            // 
            // adxRibbonGroup3
            // 
            this.adxRibbonGroup3.Caption = "Settings on the file system";
            this.adxRibbonGroup3.Controls.Add(this.label2Path);
            this.adxRibbonGroup3.Controls.Add(this.label2Read);
            this.adxRibbonGroup3.Controls.Add(this.button2);
            this.adxRibbonGroup3.Id = "adxRibbonGroup_17549f505c9c4e7f9f4c40ef1409b63d";
            this.adxRibbonGroup3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup3.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // label2Path
            // 
            this.label2Path.Caption = "Path:";
            this.label2Path.Id = "adxRibbonLabel_8dc2d6f339dd432595de4d5ba65b92b9";
            this.label2Path.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // label2Read
            // 
            this.label2Read.Caption = "Value read:";
            this.label2Read.Id = "adxRibbonLabel_55d258fb30e84f8a8a3480303ec9431a";
            this.label2Read.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            // 
            // button2
            // 
            this.button2.Caption = "Toggle Button2";
            this.button2.Id = "adxRibbonButton_730c1d0e29ff429e8134007405b5f4e5";
            this.button2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.button2.Ribbons = AddinExpress.MSO.ADXRibbons.msrExcelWorkbook;
            this.button2.ToggleButton = true;
            this.button2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.button2_OnClick);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(100, 20);
            this.textBox1.TabIndex = 0;
            this.textBox1.Text = "<settings>\r\n<setting name=\"Button1\" state=\"1\" />\r\n<setting name=\"Button2\" state=\"1\" />\r\n</settings>";
            // 
            // AddinModule
            // 
            this.AddinName = "TestAddinForOfficeFromStore";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaExcel;
            this.OnRibbonBeforeCreate += new AddinExpress.MSO.ADXRibbonBeforeCreate_EventHandler(this.AddinModule_OnRibbonBeforeCreate);

        }
        #endregion
    }
}
