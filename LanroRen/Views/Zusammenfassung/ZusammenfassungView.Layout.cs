/*
 * Builds the summary page entirely in code: a transfer toolbar command, a hidden activity
 * indicator and a table view of six sections, each control bound by property name to the page's
 * binding context. The fields stay null until InitializeComponent runs.
 */
using LanroRen.Models.DTOs;
using LanroRen.Utilites.Translation;
using LanroRen.Utilites.Xaml;
using LanroRen.ViewModels;
using LanroRen.Views.BaustellenkontrolleDetails;
using LanroRen.Views.CustomRenders;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;
using SQLite;
using LanroRen.Models;
using Plugin.Media;

namespace LanroRen.Views.Zusammenfassung
{
    public partial class ZusammenfassungView : ContentPage
    {
        private ToolbarItem transferKontrolleToolbarItem;
        private ActivityIndicator waitIcon;
        private TableView zusammenfassungTableView;
        private TableSection tabMaengel;
        private ViewCell ueberschrift;
        private TableSection tabNotizen;
        private ViewCell notizenLabel;
        private ViewCell NoteViewCell;
        private TableSection tabPositiveAspekte;
        private ViewCell positiveAspekteLabel;
        private Label posAspekteText;
        private CustomSwitch switchPositiveAspekte;
        private TableSection tabAnmerkungenAV;
        private ViewCell anmerkungAVLabel;
        private Label anmerkungenAVText;
        private CustomSwitch anmerkungenAVSwitch;
        private TableSection tabUnterschriften;
        private ViewCell unterschriftenLabel;
        private Image unterschriftQualitaetssicherung;
        private Image unterschriftArbeitsverantwortlicher;

        /// <summary>
        /// Each signature image and its caption label share one command per signer, with the Image
        /// itself as the command parameter. The switches and the signature cells are enabled only
        /// while IstNichtUebertragen is true.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "bic", new ByteToImageFieldConverter() },
                { "fieldLabelConverter", new FieldLabelConverter() }
            };
            Title = "LanroRen.Zusammenfassung".Translate();
            transferKontrolleToolbarItem = new ToolbarItem
            {
                StyleId = "transferKontrolleToolbarItem"
            };
            transferKontrolleToolbarItem.Text = "LanroRen.Übertragen".Translate();
            transferKontrolleToolbarItem.SetBinding(MenuItem.CommandProperty, new Binding("UbertragenCommand"));
            transferKontrolleToolbarItem.Icon = new OnPlatform<FileImageSource>
            {
                WinPhone = "ic_transfer.png"
            };
            ToolbarItems.Add(transferKontrolleToolbarItem);
            var layout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            waitIcon = new ActivityIndicator
            {
                StyleId = "waitIcon"
            };
            waitIcon.IsRunning = false;
            waitIcon.IsVisible = false;
            waitIcon.WidthRequest = 30;
            waitIcon.HorizontalOptions = LayoutOptions.Center;
            layout.Children.Add(waitIcon);

            #region Firmentabelle

            #region Firma ausgewählt

            var firmaAuswahlCell = new CustomAuswahlCell
            {
                Text = "LanroRen.Firma".Translate(),
                StyleId = "none",
                Margin = new Thickness(10, 0, 0, 0)
            };
            firmaAuswahlCell.SetBinding(CustomAuswahlCell.AuswahlProperty,
                new Binding("Baustellenkontrolle.Firma.Bezeichnung"));

            var firmenTableSection = new TableSection("");
            firmenTableSection.Add(firmaAuswahlCell);
            #endregion

            #region Datum ausgewählt

            var dateLabel = new Label
            {
                Text = "LanroRen.Datum".Translate(),
                VerticalOptions = LayoutOptions.Center,
                FontSize = new OnIdiom<double>
                {
                    Phone = 18,
                    Tablet = 20,
                    Desktop = 20
                },
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(10, 0, 0, 0)
            };

            var dateValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = new OnIdiom<double>
                {
                    Phone = 18,
                    Tablet = 20,
                    Desktop = 20
                },
                StyleId = "none"
            };

            dateValueLabel.SetBinding(Label.TextProperty, new Binding("Baustellenkontrolle.KontrolleDatum",
                stringFormat: "{0:d/M/yyyy HH:mm}"));

            var dateCell = new ViewCell
            {
                StyleId = "none",
                View = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["StackLayoutStyle"],
                    BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") },
                    Children =
                    {
                        dateLabel,
                        dateValueLabel
                    }
                }
            };
            dateCell.SetBinding(Cell.IsEnabledProperty, new Binding("Edit"));

            firmenTableSection.Add(dateCell);
            #endregion

            #region Bearbeiten ausgewählt

            var arbeitsverantwortlicherAuswahlCell = new CustomAuswahlCell
            {
                Text = "LanroRen.Arbeitsverantwortlicher".Translate(),
                StyleId = "none",
                Margin = new Thickness(10, 0, 0, 0)
            };
            arbeitsverantwortlicherAuswahlCell.SetBinding(CustomAuswahlCell.AuswahlProperty,
                new Binding("Arbeitsverantwortlicher", BindingMode.TwoWay));

            firmenTableSection.Add(arbeitsverantwortlicherAuswahlCell);

            var baustellenArtAuswahlCell = new CustomAuswahlCell
            {
                Text = "LanroRen.Baustellenart".Translate(),
                StyleId = "none",
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") }
            };
            baustellenArtAuswahlCell.SetBinding(CustomAuswahlCell.AuswahlProperty,
                new Binding("Baustellenart", BindingMode.TwoWay));

            firmenTableSection.Add(baustellenArtAuswahlCell);

            var baumassnahmeAuswahlCell = new CustomAuswahlCell
            {
                Text = "LanroRen.Baumassnahme".Translate(),
                StyleId = "none",
                Margin = new Thickness(10, 0, 0, 0)
            };
            baumassnahmeAuswahlCell.SetBinding(CustomAuswahlCell.AuswahlProperty,
                new Binding("Baumassnahme", BindingMode.TwoWay));

            firmenTableSection.Add(baumassnahmeAuswahlCell);

            var strasseAuswahlCell = new CustomAuswahlCell
            {
                StyleId = "none",
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") }
            };
            strasseAuswahlCell.SetBinding(CustomAuswahlCell.TextProperty,
                new Binding("ClientFieldLabels",
                    converter: (IValueConverter) Resources["fieldLabelConverter"],
                    converterParameter: "Strasse"));
            strasseAuswahlCell.SetBinding(CustomAuswahlCell.AuswahlProperty,
                new Binding("Strasse", BindingMode.TwoWay));

            firmenTableSection.Add(strasseAuswahlCell);

            var ortAuswahlCell = new CustomAuswahlCell
            {
                Text = "LanroRen.Ort".Translate(),
                StyleId = "none",
                Margin = new Thickness(10, 0, 0, 0)
            };
            ortAuswahlCell.SetBinding(CustomAuswahlCell.AuswahlProperty,
                new Binding("Ort", BindingMode.TwoWay));

            firmenTableSection.Add(ortAuswahlCell);
            #endregion
            #endregion


            #region Maengel

            tabMaengel = new TableSection
            {
                Title = Device.OnPlatform(
                    Android: "LanroRen.Mängel".Translate(),
                    iOS: "LanroRen.Mängel".Translate(),
                    WinPhone: " ").ToString()
            };
            ueberschrift = new ViewCell
            {
                StyleId = "none",
                View = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["Padding"],
                    BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") },
                    Children =
                    {
                        new Label
                        {
                            Text = "LanroRen.Mängel".Translate(),
                            VerticalOptions = LayoutOptions.Start,
                            FontSize = new OnIdiom<double>
                            {
                                Phone = 18,
                                Tablet = 20,
                                Desktop = 20
                            },
                            Margin = new Thickness(10, 0, 0, 0),
                            LineBreakMode = LineBreakMode.TailTruncation
                        }
                    }
                }
            };
            
            ueberschrift.SetBinding(Cell.IsEnabledProperty, new Binding("Edit"));

            tabMaengel.Add(ueberschrift);
            tabMaengel.Add(new ViewCell());
            #endregion

            #region Notizen

            tabNotizen = new TableSection
            {
                Title = Device.OnPlatform(
                    Android: "LanroRen.Notizen".Translate(),
                    iOS: "LanroRen.Notizen".Translate(),
                    WinPhone: " ").ToString()
            };

            var notizenUeberschrift = new Label
            {
                Text = "LanroRen.Notizen".Translate(),
                VerticalOptions = LayoutOptions.Start,
                FontSize = new OnIdiom<double>
                {
                    Phone = 18,
                    Tablet = 20,
                    Desktop = 20
                },
                Margin = new Thickness(10, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = new OnPlatform<bool> { WinPhone = true }
            };
            var notizenTextLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(15, 5),
                MinimumHeightRequest = 50,
                IsVisible = true
            };

            notizenTextLabel.SetBinding(Label.TextProperty, new Binding("Notizen"));
            
            var notizenStackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["Padding"],
                BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") },
                Children =
                {
                    notizenUeberschrift
                }
            };

            notizenLabel = new ViewCell
            {
                View = notizenStackLayout,
                StyleId = "none"
            };
            notizenLabel.SetBinding(Cell.IsEnabledProperty, new Binding("Edit"));

            NoteViewCell = new ViewCell
            {
                View = notizenTextLabel,
                StyleId = "none"
            };

            tabNotizen.Add(notizenLabel);
            tabNotizen.Add(NoteViewCell);
            #endregion

            #region Positive Aspekte

            tabPositiveAspekte = new TableSection
            {
                Title = Device.OnPlatform(
                    Android: "LanroRen.PositiveAspekte".Translate(),
                    iOS: "LanroRen.PositiveAspekte".Translate(),
                    WinPhone: " ").ToString()
            };

            var positiveAspekteUeberschrift = new Label
            {
                Text = "LanroRen.PositiveAspekte".Translate(),
                VerticalOptions = LayoutOptions.Start,
                FontSize = new OnIdiom<double>
                {
                    Phone = 18,
                    Tablet = 20,
                    Desktop = 20
                },
                Margin = new Thickness(10, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = new OnPlatform<bool> { WinPhone = true }
            };

            positiveAspekteLabel = new ViewCell
            {
                StyleId = "none",
                View = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["Padding"],
                    BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") },
                    Children =
                    {
                        positiveAspekteUeberschrift
                    }
                }
            };

            posAspekteText = new Label
            {
                Text = "LanroRen.PositiveAspekteErwaehnen".Translate(),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(7, 5),
                StyleId = "posAspekteText"
            };

            switchPositiveAspekte = new CustomSwitch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                StyleId = "switchPositiveAspekte"
            };
            switchPositiveAspekte.SetBinding(Switch.IsToggledProperty,
                new Binding("PositiveAspekteErwaehnen", BindingMode.TwoWay));
            switchPositiveAspekte.SetBinding(Switch.IsEnabledProperty,
                new Binding("IstNichtUebertragen"));

            var positiveAspekteStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Children =
                {
                    posAspekteText,
                    switchPositiveAspekte
                }
            };

            var positiveAspekteCell = new ViewCell
            {
                StyleId = "none",
                View = positiveAspekteStackLayout
            };

            tabPositiveAspekte.Add(positiveAspekteLabel);
            tabPositiveAspekte.Add(positiveAspekteCell);


            #endregion

            #region Anmerkungen AV
            tabAnmerkungenAV = new TableSection
            {
                Title = Device.OnPlatform(
                    Android: "LanroRen.AnmerkungenAV".Translate(),
                    iOS: "LanroRen.AnmerkungenAV".Translate(),
                    WinPhone: " ").ToString()
            };

            var anmerkungAVUeberschrift = new Label
            {
                Text = "LanroRen.AnmerkungenAV".Translate(),
                VerticalOptions = LayoutOptions.Start,
                FontSize = new OnIdiom<double>
                {
                    Phone = 18,
                    Tablet = 20,
                    Desktop = 20
                },
                Margin = new Thickness(10, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = new OnPlatform<bool> { WinPhone = true }
            };

            anmerkungAVLabel = new ViewCell
            {
                StyleId = "none",
                View = new StackLayout
                {
                    Style = (Style)Application.Current.Resources["Padding"],
                    BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") },
                    Children =
                    {
                        anmerkungAVUeberschrift
                    }
                }
            };

            anmerkungenAVText = new Label
            {
                Text = "LanroRen.KontrolleErgebnis".Translate(),
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(7, 5),
                StyleId = "anmerkungenAVText"
            };

            anmerkungenAVSwitch = new CustomSwitch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                StyleId = "anmerkungenAVSwitch"
            };

            anmerkungenAVSwitch.SetBinding(Switch.IsToggledProperty,
                new Binding("NoEinverstaendnisAV", BindingMode.TwoWay));
            anmerkungenAVSwitch.SetBinding(Switch.IsEnabledProperty,
                new Binding("IstNichtUebertragen"));

            var anmerkungAVStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Children =
                {
                    anmerkungenAVText,
                    anmerkungenAVSwitch
                }
            };

            var anmerkungAVCell = new ViewCell
            {
                StyleId = "none",
                View = anmerkungAVStackLayout
            };

            tabAnmerkungenAV.Add(anmerkungAVLabel);
            tabAnmerkungenAV.Add(anmerkungAVCell);
            #endregion

            #region Unterschriftenfeld

            tabUnterschriften = new TableSection
            {
                Title = Device.OnPlatform(
                    Android: "LanroRen.Unterschriften".Translate(),
                    iOS: "LanroRen.Unterschriften".Translate(),
                    WinPhone: " ").ToString()
            };

            var unterschriftenUeberschrift = new Label
            {
                Text = "LanroRen.Unterschriften".Translate(),
                VerticalOptions = LayoutOptions.Start,
                FontSize = new OnIdiom<double>
                {
                    Phone = 18,
                    Tablet = 20,
                    Desktop = 20
                },
                Margin = new Thickness(10, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                IsVisible = new OnPlatform<bool> { WinPhone = true }
            };

            var unterschriftenStackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["Padding"],
                Orientation = StackOrientation.Vertical,
                BackgroundColor = new OnPlatform<Color> { WinPhone = Color.FromHex("f9f9f9") },
                Children = {
                unterschriftenUeberschrift
                }
            };

            unterschriftenLabel = new ViewCell
            {
                StyleId = "none",
                View = unterschriftenStackLayout,
                Height = new OnPlatform<double> { Android = 0 }
            };
            
            unterschriftenLabel.SetBinding(Cell.IsEnabledProperty, new Binding("IstNichtUebertragen"));

            tabUnterschriften.Add(unterschriftenLabel);

            #region FirmaUnterschrift

            var firmanleiterLabel = new Label
            {
                Text = "LanroRen.DurchspracheBestaetigt".Translate(),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(firmanleiterLabel, 1);
            Grid.SetRow(firmanleiterLabel, 1);

            unterschriftQualitaetssicherung = new Image
            {
                StyleId = "unterschriftQualitaetssicherung",
                Margin = new Thickness(5),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            unterschriftQualitaetssicherung.SetBinding(Image.SourceProperty,
                new Binding("UnterschriftQualitaetssicherungImage", BindingMode.TwoWay));
            Grid.SetRow(unterschriftQualitaetssicherung, 2);
            Grid.SetColumn(unterschriftQualitaetssicherung, 0);
            var qualitaetssicherungImageTap = new TapGestureRecognizer();
            qualitaetssicherungImageTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ShowPopUpCommandQS"));
            qualitaetssicherungImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Binding(".", source: unterschriftQualitaetssicherung));
            unterschriftQualitaetssicherung.GestureRecognizers.Add(qualitaetssicherungImageTap);

            unterschriftArbeitsverantwortlicher = new Image
            {
                StyleId = "unterschriftArbeitsverantwortlicher",
                Margin = new Thickness(5),
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            unterschriftArbeitsverantwortlicher.SetBinding(Image.SourceProperty,
                new Binding("UnterschriftArbeitsverantwortlicherImage", BindingMode.TwoWay));
            Grid.SetRow(unterschriftArbeitsverantwortlicher, 2);
            Grid.SetColumn(unterschriftArbeitsverantwortlicher, 1);
            var arbeitsverantwortlicherImageTap = new TapGestureRecognizer();
            arbeitsverantwortlicherImageTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ShowPopUpCommandAV"));
            arbeitsverantwortlicherImageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Binding(".", source: unterschriftArbeitsverantwortlicher));
            unterschriftArbeitsverantwortlicher.GestureRecognizers.Add(arbeitsverantwortlicherImageTap);

            var unterschriftVonDerQualitatssicherungLabel = new Label
            {
                Text = "LanroRen.Qualitatssicherung".Translate(),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(unterschriftVonDerQualitatssicherungLabel, 0);
            Grid.SetRow(unterschriftVonDerQualitatssicherungLabel, 3);
            var qualitaetssicherungLabelTap = new TapGestureRecognizer();
            qualitaetssicherungLabelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ShowPopUpCommandQS"));
            qualitaetssicherungLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Binding(".", source: unterschriftQualitaetssicherung));
            unterschriftVonDerQualitatssicherungLabel.GestureRecognizers.Add(qualitaetssicherungLabelTap);

            var unterschriftArbeitsverantwortlicherLabel = new Label
            {
                Text = "LanroRen.Arbeitsverantwortlicher".Translate(),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(unterschriftArbeitsverantwortlicherLabel, 1);
            Grid.SetRow(unterschriftArbeitsverantwortlicherLabel, 3);
            var arbeitsverantwortlicherLabelTap = new TapGestureRecognizer();
            arbeitsverantwortlicherLabelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("ShowPopUpCommandAV"));
            arbeitsverantwortlicherLabelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                new Binding(".", source: unterschriftArbeitsverantwortlicher));
            unterschriftArbeitsverantwortlicherLabel.GestureRecognizers.Add(arbeitsverantwortlicherLabelTap);
            
            var firmenleiterUnterschriftGrid = new Grid
            {
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(0, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(180, GridUnitType.Absolute)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                },
                Children =
                {
                    firmanleiterLabel,
                    unterschriftQualitaetssicherung,
                    unterschriftArbeitsverantwortlicher,
                    unterschriftVonDerQualitatssicherungLabel,
                    unterschriftArbeitsverantwortlicherLabel
                }
            };
            var unterschriftenCellContent = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                Children =
                {
                    firmenleiterUnterschriftGrid
                }
            };

            var unterschriftenStackCell = new ViewCell
            {
                View = unterschriftenCellContent,
                StyleId = "none"
            };
            unterschriftenStackCell.SetBinding(Cell.IsEnabledProperty, new Binding("IstNichtUebertragen"));

            tabUnterschriften.Add(unterschriftenStackCell);
            #endregion
            #endregion

            zusammenfassungTableView = new TableView
            {
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Root = new TableRoot
                {
                    firmenTableSection, tabMaengel, tabNotizen, tabPositiveAspekte, tabAnmerkungenAV, tabUnterschriften
                },
                StyleId = "zusammenfassungTableView",
            };

            layout.Children.Add(zusammenfassungTableView);

            Content = layout;
        }
    }
}
