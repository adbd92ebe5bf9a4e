/*
 * Tests of the device preset library: listing the shipped presets per form factor, keeping a
 * preset selection per device, raising a change when another instance saves a selection, and
 * saving a preset file and reading it back. Each test gets its own temporary folder, created in
 * the constructor and deleted in Dispose, so saved files never carry over between tests. The tests
 * read the shipped presets from the relative DevicePresets folder, so the working directory must
 * hold that folder.
 */
using System;
using System.IO;
using System.Linq;
using DevicePresetsController;
using Xunit;

namespace Tests
{
    public class SonicStudio3LibTests : IDisposable
    {
        // The preset files shipped beside SonicStudio3.exe, copied next to the tests.
        const string ShippedPresets = "DevicePresets";

        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets a fresh
        /// GUID-named folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public SonicStudio3LibTests() { Directory.CreateDirectory(_folder); }

        /// <summary>
        /// The delete is recursive, so it also removes the devices subfolder and the files the
        /// tests save.
        /// </summary>
        public void Dispose() { Directory.Delete(_folder, true); }

        [Fact]
        public void ShippedPresetsAreListedPerFormFactorWithCustom()
        {
            var enumerator = new DevicePresetEnumerator(new DevicePresetFilesEnumerator(ShippedPresets));
            // The array is indexed by each form factor's integer value and holds its one
            // non-custom preset ID; the last assertion needs all three IDs to differ.
            var own = new Guid[3];
            foreach (FormFactor formFactor in Enum.GetValues(typeof(FormFactor)))
            {
                var presets = enumerator.GetDevicePresets(formFactor).ToList();
                // Single fails unless each form factor lists exactly one preset with the empty ID,
                // the Custom one, and that preset must be editable.
                Assert.True(presets.Single(p => p.ID == Guid.Empty).IsEditable);
                own[(int)formFactor] = presets.Single(p => p.ID != Guid.Empty).ID;
            }
            Assert.Equal(3, own.Distinct().Count());
        }

        [Fact]
        public void SelectionIsSavedPerDevice()
        {
            var generic = Path.Combine(_folder, "generic.xml");
            var specific = Path.Combine(_folder, "devices");
            var a = new DevicePresetSelectionXmlSource(generic, specific, "{0.0.0.00000000}.{a}");
            var b = new DevicePresetSelectionXmlSource(generic, specific, "{0.0.0.00000000}.{b}");
            // Before anything is saved for this device, Read throws instead of returning an empty
            // selection.
            Assert.ThrowsAny<Exception>(() => a.Read());
            Guid ga = Guid.NewGuid(), gb = Guid.NewGuid();
            var selection = new DevicePresetSelection();
            selection[FormFactor.HEADPHONE] = ga;
            a.Save(selection);
            // The same selection object is changed after a's save, so b's different value proves a
            // wrote its own copy.
            selection[FormFactor.HEADPHONE] = gb;
            b.Save(selection);
            // A new source with a's device ID reads from disk, so the value cannot come from state
            // held in a.
            Assert.Equal(ga, new DevicePresetSelectionXmlSource(generic, specific, "{0.0.0.00000000}.{a}").Read()[FormFactor.HEADPHONE]);
            Assert.Equal(gb, b.Read()[FormFactor.HEADPHONE]);
            // A form factor never set in the selection reads back as Guid.Empty.
            Assert.Equal(Guid.Empty, b.Read()[FormFactor.SPEAKER]);
        }

        [Fact]
        public void SelectionSavedElsewhereIsRaised()
        {
            var specific = Path.Combine(_folder, "devices");
            var watched = new DevicePresetSelectionXmlSource(Path.Combine(_folder, "generic.xml"), specific, "dev");
            var raised = new System.Threading.ManualResetEventSlim();
            watched.SelectionChanged += raised.Set;
            // A second instance saves, so the event must come from watching the saved files rather
            // than from the watched instance's own Save.
            new DevicePresetSelectionXmlSource(Path.Combine(_folder, "generic.xml"), specific, "dev").Save(new DevicePresetSelection());
            // Wait blocks for up to 5000 ms, so the test still passes if the event arrives on
            // another thread after Save returns.
            Assert.True(raised.Wait(5000));
            watched.SelectionChanged -= raised.Set;
        }

        [Fact]
        public void PresetIsSavedAndReadBack()
        {
            // The shipped presets are copied so that Save changes the copies and not the shipped
            // files.
            foreach (var file in Directory.GetFiles(ShippedPresets))
                File.Copy(file, Path.Combine(_folder, Path.GetFileName(file)));
            // This picks the file whose preset has the empty ID, which is the editable Custom
            // preset.
            var source = new DevicePresetFilesEnumerator(_folder).GetDevicePresetSources().First(s => s.Read().ID == Guid.Empty);
            var preset = source.Read();
            preset.EQGains.Add(new DevicePresetGain { Setting = 7, Value = -3.5f });
            source.Save(preset);
            // Reading through the enumerator for SPEAKER shows that the Custom entry it lists is
            // loaded from the saved file and keeps its Custom name.
            var read = new DevicePresetEnumerator(new DevicePresetFilesEnumerator(_folder))
                .GetDevicePresets(FormFactor.SPEAKER).Single(p => p.ID == Guid.Empty);
            Assert.Equal(-3.5f, read.EQGains.Single(g => g.Setting == 7).Value);
            Assert.Equal("Custom", read.Name);
        }
    }
}
