/*
 * Builds the Revit ribbon for the plugin when Revit starts it, and keeps references to two stacked
 * filter buttons so their label, tooltip and icon can be switched later. OnStartup first reads an
 * optional PrivateMode.txt in the user's Documents\MivoDor folder to set two flags, then calls
 * InitUI once to create the tab, the panel and its buttons. Each button points Revit at a command
 * class and an availability class in this same assembly. The static App field exposes the single
 * running instance, so the two Toggle methods can be reached after startup. OnShutdown only
 * disconnects the static updater if one was set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using MivoDor.Datas;
using Autodesk.Revit.DB.Structure;

namespace MivoDor
{
    public class MivoDorApplication : IExternalApplication
	{
        /// <summary>
        /// Assigned at the start of OnStartup, so it stays null until Revit has started the
        /// application.
        /// </summary>
        public static MivoDorApplication App;
        public UIControlledApplication RvtControlledApplication;
        /// <summary>
        /// OnShutdown disconnects this only when it is non-null, so it can stay unset for a whole
        /// session without error.
        /// </summary>
        public static MivoDorUpdater sUpdater;
        public const string sAppName = "MivoDor";
        public const string sGabaritName = "MivoDor_Gabarit_2019.rte";


        /// <summary>
        /// True only when PrivateMode.txt exists in the user's Documents\MivoDor folder.
        /// </summary>
        public bool PrivateMode { get; set; }
        /// <summary>
        /// Becomes true only in private mode and only when PrivateMode.txt contains a line exactly
        /// equal to "UseDialogV3".
        /// </summary>
        public bool UseDialogV3 { get; set; }

        // Boutons pour activer-désactiver les filtres d'affichage des ossatures
        private RibbonItem mConnectedOssatureFilterBtn;
        /// <summary>
        /// Filled by InitUI from the result of AddStackedItems; calling either Toggle method before
        /// InitUI has run would dereference a null field.
        /// </summary>
        private RibbonItem mInitialisedOssatureFilterBtn;

        /// <summary>
        /// Initialisations et souscription aux events du plugin
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnStartup(UIControlledApplication application)
        {
            // Stored before InitUI runs, so App is already set once the buttons exist.
            App = this;
            RvtControlledApplication = application;


            // SpecialFolder.Personal resolves to the user's Documents folder, so the checked path
            // is Documents\MivoDor\PrivateMode.txt.
            if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sAppName, "PrivateMode.txt")))
            {
                PrivateMode = true;
                UseDialogV3 = false;

                // Every line is read to the end and compared as a whole, with case and spacing
                // kept, so " UseDialogV3" or "usedialogv3" leaves the flag false; all other lines
                // are ignored.
                using (var file = new StreamReader(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sAppName, "PrivateMode.txt")))
                {
                    while (!file.EndOfStream)
                    {
                        if (file.ReadLine() == "UseDialogV3")
                        {
                            UseDialogV3 = true;
                        }
                    }
                    file.Close();
                }
                
            }
            else
            {
                // Without the file, both flags are reset to false whatever they held before.
                PrivateMode = false;
                UseDialogV3 = false;
            }
                

            // CreateRibbonTab throws if a tab named "MivoDor" already exists, so this must run
            // only once per session.
            InitUI();

            return Result.Succeeded;
        }

        /// <summary>
        /// Fermeture des souscriptions aux events
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            if (sUpdater != null)
                sUpdater.Disconnect();

            return Result.Succeeded;
        }

        /// <summary>
        /// Initialisation de l'IHM de l'application
        /// </summary>
        private void InitUI()
        {
            // The tab and its only panel share the name "MivoDor", and every button below goes
            // into that panel.
            RvtControlledApplication.CreateRibbonTab(sAppName);
            var panel = RvtControlledApplication.CreateRibbonPanel(sAppName, sAppName);


            // The full DLL path is given to each PushButtonData so Revit loads the command classes
            // from this assembly; icons are looked up in a "resources" folder next to it.
            var assemblyPath = Assembly.GetExecutingAssembly().Location;
            var assemblyDir = Path.GetDirectoryName(assemblyPath);

            // Ouverture du site internet du prescripteur
            var webSiteIcon = Path.Combine(assemblyDir, "resources", "mivodor.png");
            // The first argument is the button's internal name, the second its visible label, and
            // the last the full type name of the command class Revit runs on click.
            PushButtonData MivoDorWebSite = new PushButtonData("OpenMivoDorWebSite",
                "Prescripteur",
                assemblyPath,
                "MivoDor.Commands.OpenMivoDorWebSite");
            MivoDorWebSite.AvailabilityClassName = "MivoDor.Commands.OpenMivoDorWebSite";
            MivoDorWebSite.ToolTip = "Ouvrir l'url du prescripteur dans un navigateur";
            MivoDorWebSite.LargeImage = NewBitmapImage(webSiteIcon);
            panel.AddItem(MivoDorWebSite);

            // Ouverture d'une vidéo explicative du plugin MivoDor
            var explainVideo = Path.Combine(assemblyDir, "resources", "video.png");
            PushButtonData openVideo = new PushButtonData("OpenVideo",
                "Vidéo",
                assemblyPath,
                "MivoDor.Commands.OpenMivoDorVideo");
            openVideo.AvailabilityClassName = "MivoDor.Commands.OpenMivoDorVideo";
            openVideo.ToolTip = "Ouvrir une vidéo d'explication du plugin MivoDor";
            openVideo.LargeImage = NewBitmapImage(explainVideo);
            panel.AddItem(openVideo);

            // Ajout d'un séparateur
            panel.AddSeparator();

            // Importer charges et ossatures
            var importerIcon = Path.Combine(assemblyDir, "resources", "importer.png");
            PushButtonData importMivoDor = new PushButtonData("ImportMivoDorDatas",
                "Importer les éléments MivoDor",
                assemblyPath,
                "MivoDor.Commands.ImportMivoDorDatas");
            importMivoDor.AvailabilityClassName = "MivoDor.Commands.ImportMivoDorDatas";
            importMivoDor.ToolTip = "Importer les éléments MivoDor";
            importMivoDor.LargeImage = NewBitmapImage(importerIcon);
            panel.AddItem(importMivoDor);


            // Analyser la maquette
            var analyseIcon = Path.Combine(assemblyDir, "resources", "IPN.png");
            PushButtonData analyseStructure = new PushButtonData("AnalyseStructure",
                "Démarrer l'analyse",
                assemblyPath,
                "MivoDor.Commands.AnalyseStructure");
            analyseStructure.AvailabilityClassName = "MivoDor.Commands.AnalyseStructure";
            analyseStructure.ToolTip = "Lancer l'analyse structurelle MivoDor";
            analyseStructure.LargeImage = NewBitmapImage(analyseIcon);
            panel.AddItem(analyseStructure);

            // Ajout d'un séparateur
            panel.AddSeparator();

            //Activer/Désactiver les filtres d'affichage
            var ipnConnected = Path.Combine(assemblyDir, "resources", "poutre_ninitialised.png");
            // Image is set rather than LargeImage because stacked items show the small image; both
            // stacked buttons start with the "(off)" label and the same icon file.
            PushButtonData connectedOssFilter = new PushButtonData("ActivateCOFilter",
               "Poutres Connectées (off)",
               assemblyPath,
               "MivoDor.Commands.ViewFilterConnectedOssature")
            {
                AvailabilityClassName = "MivoDor.Commands.ViewFilterConnectedOssature",
                ToolTip = "Activer le filtre d'affichage sur les ossatures connectées pour la vue courante",
                Image = NewBitmapImage(ipnConnected)
            }; 

            var ipnInit = Path.Combine(assemblyDir, "resources", "poutre_ninitialised.png");
            PushButtonData initOssFilter = new PushButtonData("ActivateIOFilter",
               "Poutres configurées (off)",
               assemblyPath,
               "MivoDor.Commands.ViewFilterInitialisedOssature")
            {
                AvailabilityClassName = "MivoDor.Commands.ViewFilterInitialisedOssature",
                ToolTip = "Activer le filtre d'affichage sur les ossatures initialisées pour la vue courante",
                Image = NewBitmapImage(ipnInit)
            };

            // The returned list keeps the argument order, so index 0 is the connected-beam button
            // and index 1 the initialised-beam button; the two Toggle methods depend on this
            // mapping.
            IList<RibbonItem> buttonFilters = panel.AddStackedItems(connectedOssFilter, initOssFilter);
            mConnectedOssatureFilterBtn = buttonFilters[0];
            mInitialisedOssatureFilterBtn = buttonFilters[1];
        }

        // Toggle le contenu du filtre de poutres connectées
        public void ToggleConnectedOssatureFilter(bool on)
        {
            // If the stored item is not a PushButton, the label and tooltip are still changed but
            // the icon is left as it was.
            var confConnectedFilter = mConnectedOssatureFilterBtn as PushButton;
            // The directory gets a trailing "\resources\" by string concatenation, and
            // Path.Combine then appends the file name to it.
            var myAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\resources\";
            // Passing true restores the state InitUI created ("(off)" label, activation tooltip,
            // poutre_ninitialised.png); passing false shows the "(on)" label, the deactivation
            // tooltip and poutre_initialised.png.
            if (on)
            {
                mConnectedOssatureFilterBtn.ItemText = "Poutres Connectées (off)";
                mConnectedOssatureFilterBtn.ToolTip = "Activer le filtre d'affichage sur les ossatures connectées pour la vue courante";
                if (confConnectedFilter != null)
                    confConnectedFilter.Image = NewBitmapImage(Path.Combine(myAssemblyLocation, "poutre_ninitialised.png"));
            }
            else
            {
                mConnectedOssatureFilterBtn.ItemText = "Poutres Connectées (on)";
                mConnectedOssatureFilterBtn.ToolTip = "Désactiver le filtre d'affichage sur les ossatures connectées pour la vue courante";
                if(confConnectedFilter != null)
                    confConnectedFilter.Image = NewBitmapImage(Path.Combine(myAssemblyLocation, "poutre_initialised.png"));
            }
        }

        //Toggle le contenu du filtre de poutres initialisées
        public void ToggleInitialisedOssatureFilter(bool on)
        {
            // Same scheme as ToggleConnectedOssatureFilter, applied to the second stacked button
            // and its "Poutres configurées" texts.
            var confInitFilter = mInitialisedOssatureFilterBtn as PushButton;
            var myAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\resources\";
            if (on)
            {
                mInitialisedOssatureFilterBtn.ItemText = "Poutres configurées (off)";
                mInitialisedOssatureFilterBtn.ToolTip = "Activer le filtre d'affichage sur les ossatures initialisées pour la vue courante";
                if (confInitFilter != null)
                    confInitFilter.Image = NewBitmapImage(Path.Combine(myAssemblyLocation, "poutre_ninitialised.png"));
            }
            else
            {
                mInitialisedOssatureFilterBtn.ItemText = "Poutres configurées (on)";
                mInitialisedOssatureFilterBtn.ToolTip = "Désactiver le filtre d'affichage sur les ossatures initialisées pour la vue courante";
                if (confInitFilter != null)
                    confInitFilter.Image = NewBitmapImage(Path.Combine(myAssemblyLocation, "poutre_initialised.png"));
            }
        }

        // Fonction permettant la création des images d'icone
        private BitmapImage NewBitmapImage(string imageName)
        {
            // The Uri constructor needs an absolute path here, since a relative string throws
            // UriFormatException; every caller builds its path from the assembly directory.
            return new BitmapImage(new Uri(imageName));
        }
	}
} 
