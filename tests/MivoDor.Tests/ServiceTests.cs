// Jobs that ask the beam service: the analysis, its dialog's details and prescriptions, the load
// spreading, the updater and private mode.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MivoDor.Datas;
using RevitHost;
using Xunit;

/// <summary>
/// Drives the add-in through a simulated Revit host: each test opens a model, presses the analysis
/// button, and handles every window that appears in a callback that reads or clicks its controls
/// and then closes it. Env.Drive returns the forms it saw, so a test can check afterwards which
/// windows opened. Results are then read back from the document, its saved text, or the files left
/// in Env.Home. Private state such as the dialog's project info and affectations is reached through
/// Env.Field. The class joins the "Service" collection, and its constructor receives the Service
/// object that collection provides.
/// </summary>
[Collection("Service")]
public class ServiceTests
{
    /// <summary>
    /// Button caption passed to Env.Press to start the analysis in every test.
    /// </summary>
    const string cAnalyse = "Démarrer l'analyse";
    /// <summary>
    /// Colour a list row must take once its solution has been applied; row BackColor is compared
    /// against it.
    /// </summary>
    static readonly System.Drawing.Color sApplied = System.Drawing.Color.FromArgb(163, 253, 153);

    public ServiceTests(Service service)
    {
    }

    [Theory]
    [InlineData("Sample.rvt", "", null, "MivoDorDialog2", "kN/m")]
    [InlineData("Sample.rvt", "", "UseDialogV3", "MivoDorDialog3", "kN")]
    [InlineData("Empty.rvt", "", null, "MessageBox", "Aucune donnée à analyser")]
    [InlineData("Sample.rvt", "^  Supports = .*\n", null, "MessageBox", "Le modèle analytique n'est pas à jour")]
    public void AnalysisOpensItsDialogOrSaysWhyNot(string model, string removed, string privateMode, string window, string text)
    {
        // The second argument is a regex of model lines to drop; the last case drops every
        // Supports line, which makes the analytic model out of date.
        Host host = Env.Start(Env.Model(model, removed, ""), privateMode);
        // Snapshot of the saved model, so the test can show that neither outcome writes to the
        // document.
        string before = Env.Saved(host.Document);
        string texts = "";

        // Each window's text is appended before closing it, so the expected text is found
        // whichever window showed it.
        List<Form> windows = Env.Drive(() => Env.Press(host, cAnalyse), w => { texts += Env.Text(w); w.Close(); });

        Assert.Contains(window, windows.First().GetType().FullName);
        // A window whose "is a MivoDor dialog" answer differs from the expected window's fails, so
        // message boxes and dialogs never mix in one run.
        Assert.DoesNotContain(windows, w => w.GetType().Name.StartsWith("MivoDorDialog") != window.StartsWith("MivoDorDialog"));
        Assert.Contains(text, texts);
        Assert.Equal(before, Env.Saved(host.Document));
        // Private mode keeps the request to the service and its answer.
        Func<string, bool> kept = file => File.Exists(Path.Combine(Env.Home, file)) && File.ReadAllText(Path.Combine(Env.Home, file)).Contains("<Id>70</Id>");
        // Both files must hold element 70 exactly when privateMode is non-null, and must be
        // missing or lack it otherwise.
        Assert.Equal(new[] { privateMode != null, privateMode != null }, new[] { kept("request.xml"), kept("response.xml") });
    }

    [Theory]
    [InlineData(null, 70, "BeamFrame", "(70) Ossature IPE")]
    [InlineData(null, 60, "ColumnFrame", "(60) Poteau Poteau HE-A")]
    [InlineData(null, 90, "FloorFrame", "(90) Floor : Dalle béton 20 cm")]
    [InlineData("UseDialogV3", 70, "BeamFrame", "(70) Ossature IPE")]
    public void ClickOnAnElementInTheViewShowsItsFrame(string privateMode, int id, string frame, string text)
    {
        Host host = Env.Start(Env.Model("Sample.rvt"), privateMode);
        string shown = null;

        Env.Drive(() => Env.Press(host, cAnalyse), w =>
        {
            // After the click the selection panel must hold exactly one frame; Single fails on
            // zero or several.
            Env.ClickElement(w, id);
            Control selection = Env.Find<FlowLayoutPanel>(w, "flowLayoutPanel_selection").Controls.Cast<Control>().Single();
            // The type name prefix lets the assertion check the kind of frame as well as its text.
            shown = selection.GetType().Name + ": " + Env.Text(selection);
            w.Close();
        });

        Assert.StartsWith(frame + ": ", shown);
        Assert.Contains(text, shown);
    }

    [Fact]
    public void ColumnFrameWeighsTheBeamItCarriesWithoutTheFloorCoefficients()
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));
        string shown = null, expected = null;

        Env.Drive(() => Env.Press(host, cAnalyse), w =>
        {
            Env.ClickElement(w, 60);
            shown = Env.Find<Label>(w, "label_column_total_weight").Text;
            // Column 60 carries half of beam 70.
            StructuralBeamInfo beam = ((StructuralProjectInfo)Env.Field(w, "mSPI")).mBeams.Single(b => b.RevitElement.Id.IntegerValue == 70);
            // The expected value goes through UserWeightValue, so display strings are compared
            // rather than raw doubles.
            expected = MivoDor.Dialogs.UITools.UserWeightValue(host.Document, beam.GetTotalWeight(true, false) / 2);
            w.Close();
        });

        Assert.Equal(expected, shown);
    }

    [Fact]
    public void RequestToTheServiceWritesItsNumbersWithAPointInAnyCulture()
    {
        // A non-null private mode, as in the first test, keeps request.xml for the check below.
        Host host = Env.Start(Env.Model("Sample.rvt"), "");
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // French culture writes decimals with a comma, so any culture-sensitive formatting would
        // surface in the request.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            Env.Drive(() => Env.Press(host, cAnalyse), w => w.Close());
        }
        finally
        {
            // Restored in finally so a failing run does not leave later tests in French culture.
            Thread.CurrentThread.CurrentCulture = culture;
        }

        // Captures the text of the numeric elements only; group 2 holds the value.
        MatchCollection numbers = Regex.Matches(File.ReadAllText(Path.Combine(Env.Home, "request.xml")), "<(Length|Load|FloorTotalLoad|FloorSurfaceSupported)>([^<]*)<");
        // At least one value must carry a fraction, so the check cannot pass on integers alone.
        Assert.Contains(numbers.Cast<Match>(), m => m.Groups[2].Value.Contains("."));
        // Every value must be invariant-formatted: optional minus, digits, optional point
        // fraction, optional exponent; "1,5" fails.
        Assert.All(numbers.Cast<Match>(), m => Assert.Matches(@"^-?\d+(\.\d+)?(E[-+]\d+)?$", m.Groups[2].Value));
    }

    [Fact]
    public void BeamFrameButtonShowsTheTreeOfSupportedElements()
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));
        List<string> tree = null;

        Env.Drive(() => Env.Press(host, cAnalyse), w =>
        {
            // Drive also calls this callback for the BeamDetail window opened from the main
            // dialog; this branch handles that window.
            if (w.GetType().Name == "BeamDetail")
            {
                tree = Nodes(Env.Find<TreeView>(w, "treeView_supportedelements").Nodes).ToList();
                w.Close();
                return;
            }
            Env.ClickElement(w, 70);
            Button details = Env.Find<Button>(w, "button_beam_viewweightdetails");
            Assert.Equal("Voir le détail des éléments supportés...", details.Text);
            // The detail window this opens is read by the BeamDetail branch above.
            details.PerformClick();
            w.Close();
        });

        const string cBeam = "(70) Beam IPE200_MivoDor", cFloor = cBeam + "\\(90) Floor Dalle béton 20 cm";
        // FullPath joins ancestors with the TreeView's default backslash separator: beam 70 at the
        // root, floor 90 below it, area load 95 under the floor.
        Assert.Equal(new[] { cBeam, cFloor, cFloor + "\\(95) AreaLoad Charge surfacique 1" }, tree);
    }

    static IEnumerable<string> Nodes(TreeNodeCollection nodes)
    {
        // Pre-order walk: each node's path comes before those of its children.
        return nodes.Cast<TreeNode>().SelectMany(n => new[] { n.FullPath }.Concat(Nodes(n.Nodes)));
    }

    /// <summary>The element has the solution's type and steel, and is marked configured.</summary>
    static void AssertApplied(Document doc, int id, BeamAffectations.Affectation.AlternateSolution solution)
    {
        FamilyInstance element = (FamilyInstance)doc.GetElement(new ElementId(id));
        Assert.StartsWith(solution.Family + solution.Calibre + "_MivoDor", element.Symbol.Name);
        Assert.Equal("Acier de construction S" + solution.SteelGrade, doc.GetElement(element.StructuralMaterialId).Name);
        Assert.Equal(1, ParametersMgr.FindParameter(doc, "MivoDorInitialised", element).AsInteger());
    }

    [Fact]
    public void AffectationsFromTheServiceAreListedAndOneIsAppliedFromItsFrame()
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));
        BeamAffectations.Affectation affectation = null;

        Env.Drive(() => Env.Press(host, cAnalyse), w =>
        {
            ListView list = Env.Find<ListView>(w, "listView_affectations");
            // Each row must read like "Solution (N poutres|poteaux) : family calibre Sgrade";
            // group 1 is the element count, group 2 the kind.
            List<Match> rows = list.Items.Cast<ListViewItem>().Select(i => Regex.Match(i.Text, @"^Solution \((\d+) (poutres|poteaux)\) : \w+ \d+ S\d{3}$")).ToList();
            Assert.All(rows, r => Assert.True(r.Success));
            // Sums the counts across all rows of one kind, so solutions split over several rows
            // still total the sample's elements.
            Func<string, int> count = kind => rows.Where(r => r.Groups[2].Value == kind).Sum(r => int.Parse(r.Groups[1].Value));
            Assert.Equal(new[] { 3, 4 }, new[] { count("poutres"), count("poteaux") });  // the sample's beams and columns

            // Selecting the first row shows its affectation's frame in the selection panel.
            list.Items[0].Selected = true;
            Control frame = Env.Find<FlowLayoutPanel>(w, "flowLayoutPanel_selection").Controls.Cast<Control>().Single();
            affectation = (BeamAffectations.Affectation)Env.Field(frame, "mAffectation");
            if (affectation.Solutions.Count > 1)
            {
                Env.Find<RadioButton>(frame, "RB_0").Checked = true;
            }
            Env.Find<Button>(frame, "button_applysolution").PerformClick();
            // The row takes the applied colour as soon as its solution is applied.
            Assert.Equal(sApplied, list.Items[0].BackColor);
            w.Close();
        });

        // A negative CurrentSolutionIndex maps to the first solution; for example -1 gives
        // Solutions[0].
        BeamAffectations.Affectation.AlternateSolution solution = affectation.Solutions[Math.Max(0, affectation.CurrentSolutionIndex)];
        Assert.NotEmpty(affectation.Ids);
        Assert.All(affectation.Ids, id => AssertApplied(host.Document, id, solution));
    }

    [Fact]
    public void ApplyAllAppliesEveryChosenSolutionWithItsProgressWindow()
    {
        Host host = Env.Start(Env.Model("Sample.rvt"));
        BeamAffectations affectations = null;

        List<Form> windows = Env.Drive(() => Env.Press(host, cAnalyse), w =>
        {
            // The progress window is only recorded, so the final assertion can find it in the
            // returned list.
            if (w.GetType().Name == "ProgressStatusUI")
            {
                return;
            }
            affectations = (BeamAffectations)Env.Field(w, "mAffectations");
            // The apply-all button sits on the second tab.
            Env.Find<TabControl>(w, "tabControl1").SelectedIndex = 1;
            Env.Find<Button>(w, "button_applyaffectations").PerformClick();
            Assert.All(Env.Find<ListView>(w, "listView_affectations").Items.Cast<ListViewItem>(), i => Assert.Equal(sApplied, i.BackColor));
            w.Close();
        });

        Assert.Contains(windows, w => w.GetType().Name == "ProgressStatusUI");
        foreach (BeamAffectations.Affectation affectation in affectations.Affectations)
        {
            // Single requires each affectation to hold exactly one solution after apply-all.
            Assert.All(affectation.Ids, id => AssertApplied(host.Document, id, affectation.Solutions.Single()));
        }
    }

    /// <summary>
    /// The loads (kN) of two 6 m beams at y = 0 and y = 4 m carrying a floor of 20 cm of concrete
    /// spanning between them, with the given boundary lines, and 1.5 kN/m² more on its first metre
    /// along the beam at y = 0.
    /// </summary>
    static double[] BeamLoads(string boundary)
    {
        // Beams 7 and 8 run 6 m along x at y = 0 and y = 4, floor 9 is supported by both, and area
        // load 10 pushes 1500 N/m² down on the strip y = 0 to 1; the caller's text supplies one or
        // more Boundary lines.
        Host host = Env.Start(Env.Write(@"Level 1
  Name = N1
  Elevation = 3
PropertySet 2
  Name = B
  Density = 2500
Material 3
  Name = B
  StructuralAsset = 2
FloorType 4
  Name = D
  Layer = Structure | 3 | 0.2
Family 5
  Name = IPE
  Category = OST_StructuralFraming
FamilySymbol 6
  Name = IPE300_MivoDor
  Family = 5
Beam 7
  Symbol = 6
  Level = 1
  Start = 0 0 3
  End = 6 0 3
Beam 8
  Symbol = 6
  Level = 1
  Start = 0 4 3
  End = 6 4 3
Floor 9
  Type = 4
  Level = 1
" + boundary + @"
  SpanDirection = 90
  Supports = 7, 8
AreaLoad 10
  Name = A
  Host = 9
  Loop = 0 0 3; 6 0 3; 6 1 3; 0 1 3
  Force = 0 0 -1500
"));

        // Loads are computed on a fresh project info, then ordered by id so index 0 is beam 7 at y
        // = 0, converted from internal units to kN.
        StructuralProjectInfo spi = new StructuralProjectInfo(host.Document);
        LoadsCalculator.Calculate(spi);
        return spi.mBeams.OrderBy(b => b.RevitElement.Id.IntegerValue)
            .Select(b => UnitUtils.ConvertFromInternalUnits(b.GetTotalWeight(), DisplayUnitType.DUT_KILONEWTONS)).ToArray();
    }

    [Fact]
    public void FloorLoadIsSpreadOnTheTwoBeamsThatCarryIt()
    {
        // A 6 m x 4 m floor.
        double[] loads = BeamLoads("  Boundary = 0 0 3; 6 0 3; 6 4 3; 0 4 3");

        // Eurocode factors 1.35 (permanent: 1 kN/m² and the self weight) and 1.5 (live: 2.5 kN/m²).
        double floor = 24 * (1.35 * (1.0 + 2500 * 0.2 * 9.80665 / 1000) + 1.5 * 2.5);
        // Half the floor on each beam, the 9 kN more on the first; within one 5 cm strip of the 6 m.
        Assert.InRange(loads[1] / (floor / 2), 0.99, 1.01);
        // Both beams share the floor equally, so the difference leaves only the area load: 1.5
        // kN/m² × 6 m × 1 m = 9 kN; the floor itself is about 24 × 11.72 ≈ 281 kN, so beam 8
        // expects about 140.6 kN.
        Assert.InRange((loads[0] - loads[1]) / 9, 0.99, 1.01);
    }

    [Theory]
    // The outline's edge at y = 4 m split at x = 3 m, on a strip line that crosses the opening.
    [InlineData("0 0 3; 6 0 3; 6 4 3; 0 4 3", "0 0 3; 6 0 3; 6 4 3; 3 4 3; 0 4 3")]
    // An L whose edge at x = 3 m lies on a strip line that crosses the opening, in both directions.
    [InlineData("0 0 3; 3 0 3; 3 2 3; 6 2 3; 6 4 3; 0 4 3", "0 4 3; 6 4 3; 6 2 3; 3 2 3; 3 0 3; 0 0 3")]
    public void FloorLoadIsTheSameWhenAVertexOfTheFloorLiesOnAStripLine(string outline, string sameOutline)
    {
        // A 2 m × 1 m opening, x 2 to 4 and y 2.5 to 3.5, added as a second Boundary line.
        const string cOpening = "\n  Boundary = 2 2.5 3; 4 2.5 3; 4 3.5 3; 2 3.5 3";
        double[] expected = BeamLoads("  Boundary = " + outline + cOpening);
        double[] loads = BeamLoads("  Boundary = " + sameOutline + cOpening);

        // Rounding to six places lets only floating-point noise differ between the two outlines.
        Assert.Equal(expected.Select(l => Math.Round(l, 6)), loads.Select(l => Math.Round(l, 6)));
    }

    [Fact]
    public void ChangingABeamOnceTheDialogHasClosedClearsItsInitialisedFlag()
    {
        // Binds MivoDorInitialised to framing instances, and sets it to 1 on the elements whose
        // Supports line is "60, 61" or "63, 62"; $1 keeps the matched line.
        Host host = Env.Start(Env.Model("Sample.rvt",
            "^Document 0$", "Document 0\n  Binding = MivoDorInitialised | Integer | Instance | 5b1c7e0e-8f0c-4c49-9a70-3d7b7d0f0e11 | PG_DATA | OST_StructuralFraming",
            "^(  Supports = (60, 61|63, 62))$", "$1\n  Param = MivoDorInitialised | Integer | 1"));
        Document doc = host.Document;
        Func<int, int> flag = id => ParametersMgr.FindParameter(doc, "MivoDorInitialised", (FamilyInstance)doc.GetElement(new ElementId(id))).AsInteger();
        Env.Drive(() => Env.Press(host, cAnalyse), w => w.Close());
        // The analysis run leaves beam 70 flagged.
        Assert.Equal(1, flag(70));

        // The type change happens in its own transaction after the dialog has closed.
        using (Transaction transaction = new Transaction(doc, "Changer le type"))
        {
            transaction.Start();
            ((FamilyInstance)doc.GetElement(new ElementId(70))).ChangeTypeId(new ElementId(41));
            transaction.Commit();
        }

        // Only the changed beam loses its flag; beam 71, untouched, keeps 1.
        Assert.Equal(0, flag(70));
        Assert.Equal(1, flag(71));
    }
}
