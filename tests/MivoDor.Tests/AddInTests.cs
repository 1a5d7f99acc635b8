// Jobs that need no beam service: start, import, view filters, import dialog, a
// cellular beam solution and the parse of a service answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using MivoDor;
using MivoDor.Datas;
using MivoDor.Dialogs;
using RevitHost;
using Xunit;
using FamilyManager = MivoDor.Datas.FamilyManager;

/// <summary>
/// Each test starts a host on a model with Env.Start, presses buttons or opens dialogs through
/// Env.Drive, and judges the result from host messages, the elements of the document, or the text
/// that Env.Saved gives for the document.
/// </summary>
public class AddInTests
{
    /// <summary>
    /// Stacked buttons show Image and the others LargeImage, so the bitmap is taken from whichever
    /// one the button displays; it must have loaded pixels, and only the file name of its URI is
    /// returned, so the assertions compare icon files rather than pixels.
    /// </summary>
    static string Icon(HostButton b)
    {
        BitmapImage image = (BitmapImage)(b.Stacked ? b.Item.Image : b.Item.LargeImage);
        Assert.True(image.PixelWidth > 0);
        return Path.GetFileName(image.UriSource.LocalPath);
    }

    [Fact]
    public void StartupBuildsTheTabPanelAndSixButtonsWithTheirIcons()
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));

        Assert.Empty(host.Messages);
        Assert.Equal(new[]
        {
            "Prescripteur|mivodor.png", "Vidéo|video.png", "Importer les éléments MivoDor|importer.png", "Démarrer l'analyse|IPN.png",
            "Poutres Connectées (off)|poutre_ninitialised.png", "Poutres configurées (off)|poutre_ninitialised.png",
        }, host.Buttons.Select(b => b.Text + "|" + Icon(b)));
        // Only the last two buttons, the two filter toggles, are stacked.
        Assert.Equal(new[] { false, false, false, false, true, true }, host.Buttons.Select(b => b.Stacked));
        // The tab name and panel name joined must read MivoDorMivoDor, as they do when both are
        // named MivoDor; every button must also be enabled and have a tooltip.
        Assert.All(host.Buttons, b => Assert.True(b.TabName + b.Panel.Name == "MivoDorMivoDor" && b.IsEnabled && b.Item.ToolTip.Length > 0));
    }

    /// <summary>
    /// A null content writes no private-mode file; any content seen here turns private mode on, and
    /// a line reading UseDialogV3 also turns on the V3 dialog.
    /// </summary>
    [Theory]
    [InlineData(null, false, false)]
    [InlineData("42\n", true, false)]
    [InlineData("autre\nUseDialogV3\n", true, true)]
    public void StartupReadsPrivateModeFromItsFile(string content, bool privateMode, bool dialogV3)
    {
        Env.Start(Env.Model("Empty.rvt"), content);

        Assert.Equal(new[] { privateMode, dialogV3 }, new[] { MivoDorApplication.App.PrivateMode, MivoDorApplication.App.UseDialogV3 });
    }

    /// <summary>
    /// Tests below rewrite or delete this template before pressing Import, to test the paths with
    /// loads, with no types, and with no file at all.
    /// </summary>
    static readonly string sTemplate = Path.Combine(Env.Home, "MivoDor_Gabarit_2019.rte");

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ImportBringsTheMivoDorFloorTypesMaterialsParametersAndTypes(bool templateWithLoads)
    {
        // The sample with its beam family renamed and without MivoDorConnected, the base HE-A type and the support check.
        Host host = Env.Start(Env.Model("Sample.rvt", "^.*MivoDorConnected.*\n", "", "^FamilySymbol 51\n(  .*\n)*", "", "Supports = true", "Supports = false",
            "^  Name = IPE$", "  Name = Poutre"));
        Document doc = host.Document;
        if (templateWithLoads)
        {
            // The template's floor types carry the two load parameters already.
            File.WriteAllText(sTemplate, File.ReadAllText(sTemplate).Replace("Document 0\n",
                "Document 0\n  Binding = Charge d'Exploitation | AreaForce | Type | 7ba07ab7-dd9b-41f3-be01-167c4f56c4e8 | PG_DATA | OST_Floors\n"
                + "  Binding = Charge Permanente | AreaForce | Type | 613b4024-37bf-4e41-8d24-d00daf8efad3 | PG_DATA | OST_Floors\n"));
        }

        // The handler leaves each window alone, so the progress window has to hide itself; Drive
        // returns the forms it saw, which is how the test finds it.
        List<Form> windows = Env.Drive(() => Env.Press(host, "Importer les éléments MivoDor"), w => { });

        Assert.Contains(windows, w => w is ProgressStatusUI && !w.Visible);
        Func<Type, IEnumerable<Element>> all = type => new FilteredElementCollector(doc).OfClass(type).Cast<Element>();
        // Type names are prefixed with their family name because the same type name occurs in
        // several families, for example IPE000_MivoDor in both IPE and Poteau IPE.
        Func<Element, string> name = e => (e is FamilySymbol ? ((FamilySymbol)e).FamilyName + "/" : "") + e.Name;
        // In xUnit the first set is the superset, so every expected name must exist in the model,
        // while the model may hold other types and materials as well.
        Assert.Subset(new HashSet<string>(all(typeof(FamilySymbol)).Concat(all(typeof(FloorType))).Concat(all(typeof(Material))).Select(name)), new HashSet<string>
        {
            "IPE/IPE000_MivoDor", "IPE/IPE000_MivoDor_Connectée", "HE-A/HEA000_MivoDor", "HE-A/HEA000_MivoDor_Connectée", "HE-B/HEB000_MivoDor",
            "HE-B/HEB000_MivoDor_Connectée", "Poutre CB/PoutreCB000_MivoDor_Connectée", "Poteau IPE/IPE000_MivoDor", "Poteau HE-A/HEA000_MivoDor",
            "Poteau HE-B/HEB000_MivoDor", "_MivoDor_Alveolé_37cm", "_MivoDor_Collaborant_18 cm", "_MivoDor_Predalles_22 cm",
            "Acier de construction S275", "Acier de construction S355", "Acier de construction S460",
        });
        // The model edit removed MivoDorConnected, so finding it again on beam 70 shows that
        // Import adds the parameter back.
        Assert.NotNull(ParametersMgr.FindParameter(doc, "MivoDorConnected", (FamilyInstance)doc.GetElement(new ElementId(70))));
        if (templateWithLoads)
        {
            Element floorType = all(typeof(FloorType)).Single(e => e.Name == "_MivoDor_Collaborant_18 cm");
            // Loads are converted to daN/m² and rounded to six places, so a conversion error like
            // 249.9999999 still compares equal to 250.
            Func<string, double> load = n => Math.Round(UnitUtils.ConvertFromInternalUnits(floorType.LookupParameter(n).AsDouble(), DisplayUnitType.DUT_DECANEWTONS_PER_SQUARE_METER), 6);
            Assert.Equal(new[] { 250.0, 100.0 }, new[] { load("Charge d'Exploitation"), load("Charge Permanente") });
        }
        else
        {
            // Without the template bindings, Import must still put both load parameters on floor
            // 90.
            Element floor = doc.GetElement(new ElementId(90));
            Assert.True(floor.LookupParameter("Charge Permanente") != null && floor.LookupParameter("Charge d'Exploitation") != null);
        }
        string saved = Env.Saved(doc);
        // The id is followed by a newline so that Contains matches the whole id: an expected id 12
        // cannot match a saved line ending in 123.
        Func<string, string> ipe000 = family => all(typeof(FamilySymbol)).Single(e => name(e) == family + "/IPE000_MivoDor").Id + "\n";
        Assert.Contains("DefaultFamilyType = OST_StructuralFraming | " + ipe000("IPE"), saved);
        Assert.Contains("DefaultFamilyType = OST_StructuralColumns | " + ipe000("Poteau IPE"), saved);
        // The default floor type id is read back from the saved text, and that element's name has
        // to be one of the MivoDor floor types.
        Assert.StartsWith("_MivoDor_", doc.GetElement(new ElementId(int.Parse(Regex.Match(saved, @"DefaultElementType = FloorType \| (\d+)").Groups[1].Value))).Name);
        // The model edit turned the support check off, so finding it on after Import shows that
        // Import turned it on.
        Assert.Contains("AnalyticalModelAutoCheckMemberSupports = true", saved);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("Document 0\n")]
    public void ImportWithoutItsTemplateOrItsTypesClosesItsWindowAndFailsWithoutChangingTheModel(string template)
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));
        // Null deletes the template; otherwise the template holds only a document header and no
        // types.
        if (template == null)
        {
            File.Delete(sTemplate);
        }
        else
        {
            File.WriteAllText(sTemplate, template);
        }
        string before = Env.Saved(host.Document);

        // A progress window left open would stay until Drive gives up.
        Env.Drive(() => host.Press("Importer les éléments MivoDor"), w => { });

        // Single requires exactly one message: a missing template is reported as introuvable, and
        // one without types as empty.
        Assert.Contains(template == null ? "introuvable" : "empty", host.Messages.Single().Details);
        // Identical saved text before and after shows that the failed import changed nothing in
        // the model.
        Assert.Equal(before, Env.Saved(host.Document));
    }

    [Theory]
    [InlineData("Poutres Connectées", "MivoDor_ConnectedOssature_Filter|OST_StructuralFraming", "ALL_MODEL_TYPE_COMMENTS | Equals | Text | ConnectedMivoDor",
        "ProjectionLineWeight=2; SurfaceForegroundPatternId=22")]
    [InlineData("Poutres configurées", "MivoDor_InitialisedOssature_Filter|OST_StructuralFraming MivoDor_InitialisedColumn_Filter|OST_StructuralColumns",
        "MivoDorInitialised | Equals | Integer | 1", "ProjectionLineColor=0 255 0; SurfaceForegroundPatternColor=0 255 0")]
    public void FilterToggleAddsItsFiltersToTheActiveViewThenRemovesThem(string button, string filters, string rule, string overrides)
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));
        var view = host.Document.ActiveView;
        HostButton toggle = host.FindButton(button + " (off)");

        host.Press(toggle);

        // Only the first ten characters of the tooltip are compared; they change between
        // Désactiver and Activer le together with the icon.
        Assert.Equal(button + " (on)|Désactiver|poutre_initialised.png", toggle.Text + "|" + toggle.Item.ToolTip.Substring(0, 10) + "|" + Icon(toggle));
        string saved = Env.Saved(host.Document);
        // For each applied filter id, the regex takes the Name and Categories lines of its
        // ParameterFilter record in the saved text and formats them as name|categories.
        Assert.Equal(filters, string.Join(" ", view.GetFilters().Select(id => Regex.Match(saved, "ParameterFilter " + id + "\n  Name = (.*)\n  Categories = (.*)\n").Result("$1|$2"))));
        // Each applied filter must be visible, which is the true field, and carry exactly the
        // override text, written in the Filter line format of View.Write.
        Assert.All(view.GetFilters(), id => Assert.Contains("Filter = " + id + " | true | " + overrides + "\n", saved));
        Assert.Contains("Rule = " + rule, saved);

        // Pressing again turns the toggle off, which removes every filter it applied.
        host.Press(toggle);

        Assert.Equal(button + " (off)|Activer le|poutre_ninitialised.png", toggle.Text + "|" + toggle.Item.ToolTip.Substring(0, 10) + "|" + Icon(toggle));
        Assert.Empty(view.GetFilters());
        Assert.Empty(host.Messages);
    }

    [Theory]
    [InlineData("Poutres Connectées")]
    [InlineData("Poutres configurées")]
    public void FilterToggleOnAModelWithoutFramingReportsAndChangesNothing(string button)
    {
        Host host = Env.Start(Env.Model("Empty.rvt"));
        string before = Env.Saved(host.Document);
        string message = null;

        // The handler keeps the error dialog's text and closes the dialog, so that Drive can go
        // on.
        Env.Drive(() => host.Press(button + " (off)"), w => { message = Env.Text(w); w.Close(); });

        Assert.Contains("Error while adding MivoDor", message);
        // A failed toggle stays in its off state.
        Assert.NotNull(host.FindButton(button + " (off)"));
        Assert.Equal(before, Env.Saved(host.Document));
    }

    [Fact]
    public void ImportDialogGettersGiveTheChosenTypesOrNothingWhenUnchecked()
    {
        ImportMivoDorDlg dialog = new ImportMivoDorDlg();

        // The handler checks the beam and floor replacements, leaves the column box unchecked,
        // picks entries by index, and clicks OK.
        Env.Drive(() => dialog.ShowDialog(), w =>
        {
            Env.Find<CheckBox>(w, "checkBox_replace_beam").Checked = true;
            Env.Find<ComboBox>(w, "comboBox_replace_beam").SelectedIndex = 1;
            Env.Find<CheckBox>(w, "checkBox_replace_floors").Checked = true;
            Env.Find<ComboBox>(w, "comboBox_replace_floors").SelectedIndex = 2;
            Env.Find<Button>(w, "button_ok").PerformClick();
        });

        Assert.Equal(DialogResult.OK, dialog.DialogResult);
        // An unchecked choice gives an empty string rather than a type name.
        Assert.Equal(new[] { "IPE000_MivoDor_Connectée", "", "_MivoDor_Predalles_22 cm" },
            new[] { dialog.GetNewBeamFamily(), dialog.GetNewColumnFamily(), dialog.GetNewFloorFamily() });
    }

    [Fact]
    public void CellularBeamSolutionMakesItsMissingDepthAndSetsItsOpeningsAndSteel()
    {
        Document doc = Env.Start(Env.Model("Sample.rvt")).Document;
        // All values are strings; Calibre gives the depth, and Diametre and Spacing give the
        // openings in millimetres.
        var solution = new BeamAffectations.Affectation.AlternateSolution { Family = "CB", Calibre = "420", SteelGrade = "355", Diametre = "250", Spacing = "310" };
        var affectation = new BeamAffectations.Affectation { Ids = { 70 }, Solutions = { solution } };

        // As AffectationFrame applies it.
        FamilyManager.LoadAllMissingFamilies(doc, affectation, solution);
        BeamAffectations.ManageCBFamilyAffectation(doc, new List<BeamAffectations.Affectation> { affectation }, null, -1);
        solution.ApplySolution(doc, affectation.Ids, null, null);

        FamilyInstance beam = (FamilyInstance)doc.GetElement(new ElementId(70));
        // Lengths are converted to millimetres and rounded to six places, so 420 compares exactly.
        Func<Element, string, double> mm = (e, name) => Math.Round(UnitUtils.ConvertFromInternalUnits(e.LookupParameter(name).AsDouble(), DisplayUnitType.DUT_MILLIMETERS), 6);
        Assert.Equal("Poutre CB/PoutreCB420_MivoDor_Connectée", beam.Symbol.FamilyName + "/" + beam.Symbol.Name);
        // The depth Tombant is read from the type, and the two opening values from the beam
        // instance itself.
        Assert.Equal(new[] { 420.0, 250.0, 310.0 }, new[] { mm(beam.Symbol, "Tombant"), mm(beam, "Diametre_vides"), mm(beam, "Distance_entre_deux_vides") });
        Assert.Equal("Acier de construction S355", doc.GetElement(beam.StructuralMaterialId).Name);
        // Applying a solution also marks the beam as configured, with MivoDorInitialised set to 1.
        Assert.Equal(1, ParametersMgr.FindParameter(doc, "MivoDorInitialised", beam).AsInteger());
        // The openings read back in millimetres, as they were written.
        StructuralBeamInfo info = new StructuralBeamInfo(beam);
        Assert.Equal(new[] { "250", "310" }, new[] { info.Diameter, info.Spacing });
    }

    [Fact]
    public void SolutionWhoseSteelIsNeitherInTheProjectNorInAMissingTemplateKeepsTheSteel()
    {
        Document doc = Env.Start(Env.Model("Sample.rvt")).Document;
        // With the template deleted, the S460 material cannot be loaded from anywhere.
        File.Delete(sTemplate);
        var solution = new BeamAffectations.Affectation.AlternateSolution { Family = "IPE", Calibre = "220", SteelGrade = "460" };
        var affectation = new BeamAffectations.Affectation { Ids = { 70 }, Solutions = { solution } };

        FamilyManager.LoadAllMissingFamilies(doc, affectation, solution);
        solution.ApplySolution(doc, affectation.Ids, null, null);

        FamilyInstance beam = (FamilyInstance)doc.GetElement(new ElementId(70));
        Assert.Equal("IPE220_MivoDor", beam.Symbol.Name);
        // The section still changes to IPE220, but the material stays at the beam's S275.
        Assert.Equal("Acier de construction S275", doc.GetElement(beam.StructuralMaterialId).Name);
    }

    [Fact]
    public void ParseMergesEqualAnswersAndKeepsTheAlternatesOfAnError()
    {
        // Beams 70 and 71 get the same answer, while beam 72 has an error and two alternate
        // solutions.
        string xml = "<MivoDor><Beam><Id>70</Id><Family>IPE</Family><Calibre>220</Calibre><Nuance>275</Nuance></Beam>"
            + "<Beam><Id>72</Id><Error>IPE trop faible</Error><AlternateSolution><Family>HEA</Family><Calibre>200</Calibre><Nuance>275</Nuance></AlternateSolution>"
            + "<AlternateSolution><Family>CB</Family><Calibre>400</Calibre><Nuance>355</Nuance><Diametre>250</Diametre><Spacing>310</Spacing></AlternateSolution></Beam>"
            + "<Beam><Id>71</Id><Family>IPE</Family><Calibre>220</Calibre><Nuance>275</Nuance></Beam></MivoDor>";

        // The parser is private and static, so the test reaches it through reflection.
        BeamAffectations answer = (BeamAffectations)typeof(ServerCommunication).GetMethod("ParseBeamAffectationsXML", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { xml });

        // Beams 70 and 71 are merged into one affectation even though beam 72 comes between them,
        // and they keep the order in which they appear; an answer without an error selects
        // solution 0, while the error selects -1 and keeps both alternates, with the opening sizes
        // shown in the name of the CB solution.
        Assert.Equal(new[] { "70 71||0|IPE 220 S275", "72|IPE trop faible|-1|HEA 200 S275;CB 400 S355 (Ø 250 mm, entraxe 310 mm)" }, answer.Affectations.Select(a =>
            string.Join(" ", a.Ids) + "|" + a.Error + "|" + a.CurrentSolutionIndex + "|" + string.Join(";", a.Solutions.Select(s => s.Name))));
    }
}
