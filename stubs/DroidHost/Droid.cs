// The Android device stand-in: it does the Android head's part for the app (creates App, shows its
// pages as the renderers do, answers its dialogs), reads one gesture a line from standard input and,
// once the app settles, prints the current page and any dialog.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ItfTools;
using Plugin.NFC;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DroidHost
{
    public class Droid
    {
        private readonly TextWriter FVystup;
        private readonly MainLoop FLoop = new MainLoop();
        private Application FApp;
        private AlertArguments FAlert;
        private PromptArguments FPrompt;

        public static void Main()
        {
            new Droid(Console.Out).Run(Console.In);
        }

        public Droid(TextWriter AVystup)
        {
            FVystup = AVystup;
        }

        public void Run(TextReader AVstup)
        {
            SynchronizationContext.SetSynchronizationContext(FLoop);
            Device.PlatformServices = new PlatformServices(FLoop);
            Device.Info = new DroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            // Alerts and prompts are only recorded here, not shown as Android dialogs. The next
            // input line answers them in Proved, and Ustal stops running the loop while one waits.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (oPage, oAlert) => FAlert = oAlert);
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (oPage, oPrompt) => FPrompt = oPrompt);
            FLoop.Pridej(() =>
            {
                FApp = new SelvaLia.App();
                FApp.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) FApp.MainPage?.SendDisappearing(); };
                FApp.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Ukaz(FApp.MainPage); };
                FApp.SendStart();
            });
            Ustal();
            string sRadek;
            while (!FLoop.Ukonceno && ((sRadek = AVstup.ReadLine()) != null))
            {
                FVystup.WriteLine("> " + sRadek);
                Proved(sRadek.Trim());
                Ustal();
            }
            if (FLoop.Ukonceno)
            {
                FVystup.WriteLine("(app quit)");
                return;
            }
            FLoop.Pridej(() => FApp.SendSleep());
            Ustal(false);
        }

        #region Pages
        private Page Aktualni => (FApp?.MainPage is NavigationPage oNavigace) ? oNavigace.CurrentPage : FApp?.MainPage;

        /// <summary>
        /// As the renderer shows a page: platform enabled, then Appearing (a NavigationPage passes
        /// it on to its current page). A NavigationPage's pushes and pops are followed.
        /// </summary>
        private void Ukaz(Page APage)
        {
            if (APage is NavigationPage oNavigace)
            {
                oNavigace.CurrentPage.IsPlatformEnabled = true;
                oNavigace.Pushed += (s, e) =>
                {
                    IReadOnlyList<Page> oZasobnik = oNavigace.Navigation.NavigationStack;
                    oZasobnik[oZasobnik.Count - 2].SendDisappearing();
                    Ukaz(e.Page);
                };
                oNavigace.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    Ukaz(oNavigace.CurrentPage);
                };
            }
            // Only the flag is set. No native view is created or laid out, unlike with the Android
            // renderers, so every size comes from the fixed GetNativeSize of PlatformServices.
            APage.IsPlatformEnabled = true;
            APage.SendAppearing();
        }

        /// <summary>
        /// Runs the main loop until the app settles: a dialog waits for an answer, or nothing is
        /// queued or running and no activity indicator turns. Then prints the screen when AVypsat.
        /// </summary>
        private void Ustal(bool AVypsat = true)
        {
            // Android has no such limit. If the app has not settled after 60 seconds, the screen
            // is printed as it stands.
            DateTime dKonec = DateTime.Now.AddSeconds(60);
            while (!FLoop.Ukonceno && (FAlert == null) && (FPrompt == null) && (DateTime.Now < dKonec))
            {
                if (FLoop.ProvedJednu(10))
                    continue;
                if (!FLoop.BeziOperace && !Prvky(Aktualni).OfType<ActivityIndicator>().Any(x => x.IsRunning && Plati(x, v => v.IsVisible)) && !FLoop.ProvedJednu(50))
                    break;
            }
            if (AVypsat && !FLoop.Ukonceno)
                Vypis();
        }
        #endregion

        #region Screen
        private static IEnumerable<Element> Prvky(Element AElement)
        {
            if (AElement == null)
                yield break;
            yield return AElement;
            IEnumerable<Element> oDeti = ((IElementController)AElement).LogicalChildren;
            if (AElement is Grid)
                oDeti = oDeti.OrderBy(x => Grid.GetRow(x)).ThenBy(x => Grid.GetColumn(x));
            foreach (Element oDite in oDeti.ToList())
                foreach (Element oPrvek in Prvky(oDite))
                    yield return oPrvek;
        }

        /// <summary>
        /// True when the condition holds for the element and all its parents.
        /// </summary>
        private static bool Plati(Element AElement, Func<VisualElement, bool> APodminka)
        {
            for (Element oPrvek = AElement; oPrvek != null; oPrvek = oPrvek.Parent)
                if ((oPrvek is VisualElement oVizualni) && !APodminka(oVizualni))
                    return false;
            return true;
        }

        /// <summary>
        /// The visible controls of the current page, top to bottom.
        /// </summary>
        private IEnumerable<VisualElement> Ovladace => Prvky(Aktualni).OfType<View>().Where(x => Plati(x, v => v.IsVisible));

        /// <summary>
        /// The row of the nearest grid that holds the element.
        /// </summary>
        private static object Radek(Element AElement)
        {
            for (Element oPrvek = AElement; oPrvek.Parent != null; oPrvek = oPrvek.Parent)
                if (oPrvek.Parent is Grid oGrid)
                    return (oGrid, Grid.GetRow(oPrvek));
            return AElement;
        }

        private static string Jmeno(Element AElement)
        {
            for (Element oStranka = AElement; oStranka != null; oStranka = oStranka.Parent)
                if (oStranka is Page)
                    return oStranka.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).FirstOrDefault(f => f.GetValue(oStranka) == AElement)?.Name;
            return null;
        }

        private static string Popis(VisualElement AElement)
        {
            switch (AElement)
            {
                case Label oLabel:
                    return oLabel.Text ?? oLabel.FormattedText?.ToString();
                case Entry oEntry:
                    return $"[{oEntry.Placeholder}: " + (oEntry.IsPassword ? new string('*', oEntry.Text?.Length ?? 0) : oEntry.Text) + "]";
                case Button oButton:
                    return $"<{oButton.Text ?? (oButton.ImageSource as FontImageSource)?.Glyph}>";
                case RadioButton oRadio:
                    return (oRadio.IsChecked ? "(o) " : "( ) ") + oRadio.Content;
                case CheckBox oCheck:
                    return (oCheck.IsChecked ? "[x] " : "[ ] ") + Jmeno(oCheck);
                case Switch oSwitch:
                    return (oSwitch.IsToggled ? "[on] " : "[off] ") + Jmeno(oSwitch);
                case Picker oPicker:
                    return $"{{{oPicker.SelectedItem ?? oPicker.Title}}} of: " + string.Join(", ", oPicker.Items);
                default:
                    return null;
            }
        }

        private void Vypis()
        {
            Page oStranka = Aktualni;
            if (oStranka == null)
                return;
            FVystup.WriteLine($"== {(string.IsNullOrEmpty(oStranka.Title) ? oStranka.GetType().Name : oStranka.Title)} ==");
            foreach (ToolbarItem oItem in oStranka.ToolbarItems)
                FVystup.WriteLine($"toolbar: {oItem.Text}");
            // Controls in one row of a grid share a line.
            string sRadek = null;
            object oRadek = null;
            foreach (VisualElement oPrvek in Ovladace)
            {
                string sPopis = Popis(oPrvek);
                if (string.IsNullOrEmpty(sPopis))
                    continue;
                sPopis += Plati(oPrvek, v => v.IsEnabled) ? "" : " (disabled)";
                object oNovy = Radek(oPrvek);
                if ((sRadek != null) && Equals(oNovy, oRadek))
                    sRadek += "  " + sPopis;
                else
                {
                    if (sRadek != null)
                        FVystup.WriteLine(sRadek);
                    sRadek = sPopis;
                }
                oRadek = oNovy;
            }
            if (sRadek != null)
                FVystup.WriteLine(sRadek);
            if (FAlert != null)
                FVystup.WriteLine($"!! {FAlert.Title}: {FAlert.Message} [{FAlert.Accept}] [{FAlert.Cancel}]".Replace(" []", ""));
            if (FPrompt != null)
                FVystup.WriteLine($"?? {FPrompt.Title}: {FPrompt.Message} [{FPrompt.Accept}] [{FPrompt.Cancel}]");
            FVystup.WriteLine();
        }
        #endregion

        #region Gestures
        private void Proved(string ARadek)
        {
            string sChyba = null;
            if (FAlert != null)
            {
                AlertArguments oAlert = FAlert;
                if ((ARadek != oAlert.Accept) && (ARadek != oAlert.Cancel))
                    sChyba = "answer with a button of the dialog";
                else
                {
                    FAlert = null;
                    oAlert.SetResult(ARadek == oAlert.Accept);
                }
            }
            else if (FPrompt != null)
            {
                PromptArguments oPrompt = FPrompt;
                FPrompt = null;
                oPrompt.SetResult((ARadek == oPrompt.Cancel) ? null : ARadek);
            }
            else
            {
                int iMezera = ARadek.IndexOf(' ');
                string sGesto = (iMezera < 0) ? ARadek : ARadek.Substring(0, iMezera);
                string sCil = (iMezera < 0) ? "" : ARadek.Substring(iMezera + 1);
                switch (sGesto)
                {
                    case "tap": sChyba = Tap(sCil); break;
                    case "type": sChyba = Type(sCil); break;
                    case "enter": sChyba = Enter(sCil); break;
                    case "pick": sChyba = Pick(sCil); break;
                    case "scan":
                        BroadcastIntent.SendBroadcast("com.scanner.broadcast", new Dictionary<string, string> { ["data"] = sCil });
                        break;
                    case "nfc":
                        ((NFCImplementation)CrossNFC.Current).ReadTag(sCil);
                        break;
                    case "back":
                        // Not taken by the app: Android closes it.
                        if (!FApp.MainPage.SendBackButtonPressed())
                        {
                            FApp.SendSleep();
                            FLoop.Ukonceno = true;
                        }
                        break;
                    default:
                        sChyba = "gestures: tap, type, enter, pick, scan, nfc, back";
                        break;
                }
            }
            if (sChyba != null)
                FVystup.WriteLine("(" + sChyba + ")");
        }

        /// <summary>
        /// Controls that take a touch: visible, enabled and not input-transparent.
        /// </summary>
        private IEnumerable<VisualElement> Dotykove => Ovladace.Where(x => Plati(x, v => v.IsEnabled && !v.InputTransparent)).ToList();

        private string Tap(string ACil)
        {
            ToolbarItem oItem = Aktualni.ToolbarItems.FirstOrDefault(x => x.IsEnabled && (x.Text == ACil));
            if (oItem != null)
            {
                ((IMenuItemController)oItem).Activate();
                return null;
            }
            foreach (VisualElement oPrvek in Dotykove)
            {
                bool bJmeno = Jmeno(oPrvek) == ACil;
                switch (oPrvek)
                {
                    case Button oButton when bJmeno || (oButton.Text == ACil) || ((oButton.ImageSource as FontImageSource)?.Glyph == ACil):
                        oButton.SendPressed();
                        oButton.SendReleased();
                        oButton.SendClicked();
                        return null;
                    case RadioButton oRadio when bJmeno || (oRadio.Content?.ToString() == ACil):
                        oRadio.IsChecked = true;
                        return null;
                    case CheckBox oCheck when bJmeno:
                        oCheck.IsChecked = !oCheck.IsChecked;
                        return null;
                    case Switch oSwitch when bJmeno:
                        oSwitch.IsToggled = !oSwitch.IsToggled;
                        return null;
                    case Label oLabel when (bJmeno || (oLabel.Text == ACil)) && oLabel.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (TapGestureRecognizer oTap in oLabel.GestureRecognizers.OfType<TapGestureRecognizer>())
                            oTap.SendTapped(oLabel);
                        return null;
                }
            }
            return "nothing to tap: " + ACil;
        }

        private Entry NajdiEntry(string ACil)
        {
            return Dotykove.OfType<Entry>().FirstOrDefault(x => (x.Placeholder == ACil) || (Jmeno(x) == ACil));
        }

        private string Type(string ACil)
        {
            int iRovnase = ACil.IndexOf('=');
            Entry oEntry = (iRovnase < 0) ? null : NajdiEntry(ACil.Substring(0, iRovnase));
            if ((oEntry == null) || oEntry.IsReadOnly)
                return "no entry to type in: " + ACil;
            // The whole text arrives in one assignment, so the app sees a single TextChanged.
            // Typing on Android changes the text once for each character.
            oEntry.Text = oEntry.UpdateFormsText(ACil.Substring(iRovnase + 1), oEntry.TextTransform);
            return null;
        }

        private string Enter(string ACil)
        {
            Entry oEntry = NajdiEntry(ACil);
            if (oEntry == null)
                return "no entry: " + ACil;
            oEntry.SendCompleted();
            return null;
        }

        private string Pick(string ACil)
        {
            Picker oPicker = Dotykove.OfType<Picker>().FirstOrDefault(x => x.Items.Contains(ACil));
            if (oPicker == null)
                return "no picker with: " + ACil;
            // The item is chosen without Android's picker dialog opening, so the picker gets no
            // focus change on the way.
            oPicker.SelectedIndex = oPicker.Items.IndexOf(ACil);
            return null;
        }
        #endregion
    }
}
