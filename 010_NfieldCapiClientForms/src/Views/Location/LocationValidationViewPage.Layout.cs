/*
 * Builds the location-validation page in code: a card showing latitude, longitude, current and
 * required accuracy, an info line and Retry/Continue buttons, all bound to paths under
 * LocationStatusData. Data triggers switch colors to AccentDarkText once accuracy is achieved,
 * apply the disabled button style while CanRetry or CanContinue is False, and show the progress
 * arc while Continue is unavailable. Named elements are registered in the page's name scope.
 */
using System;
using Obdetec.Capi.Client.Forms.Resources;
using Obdetec.Capi.Client.Forms.Views.CustomComponents;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Obdetec.Capi.Client.Forms.Views.Location {
    public partial class LocationValidationViewPage : ContentPage {
        private void InitializeComponent() {
            BaseContent = new BaseContentView { AutomationId = "BaseContent" };

            ListItemIconFrame = new Frame {
                AutomationId = "ListItemIconFrame",
                Style = (Style)GetStaticResource("FrameIconFocused-Card"),
                Content = new Image { Source = "ic_action_where_to_vote.png" }
            };

            var iconStack = new StackLayout {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Children = { ListItemIconFrame }
            };

            var titleStack = new StackLayout {
                Style = (Style)GetStaticResource("StackTitle-Card"),
                Children = {
                    new Label {
                        Text = StringResources.location_obtained,
                        Style = (Style)GetStaticResource("LabelTitle-Card")
                    }
                }
            };

            var headerStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { iconStack, titleStack }
            };

            LatitudeLabel = new Label {
                AutomationId = "LatitudeLabel",
                Text = StringResources.location_latitude
            };
            LatitudeValue = new Label {
                AutomationId = "LatitudeValue",
                Style = (Style)GetStaticResource("LabelLocationValue")
            };
            LatitudeValue.SetBinding(Label.TextProperty, "LocationStatusData.StringLatitude");
            var latitudeStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { LatitudeLabel, LatitudeValue }
            };

            LongitudeLabel = new Label {
                AutomationId = "LongitudeLabel",
                Text = StringResources.location_longitude
            };
            LongitudeValue = new Label {
                AutomationId = "LongitudeValue",
                Style = (Style)GetStaticResource("LabelLocationValue")
            };
            LongitudeValue.SetBinding(Label.TextProperty, "LocationStatusData.StringLongitude");
            var longitudeStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { LongitudeLabel, LongitudeValue }
            };

            CurrentAccuracyLabel = new Label {
                AutomationId = "CurrentAccuracyLabel",
                Text = StringResources.location_current_accuracy,
                TextColor = (Color)GetStaticResource("Highlight"),
                Triggers = { CreateAccuracyAchievedTrigger(typeof(Label), Label.TextColorProperty) }
            };
            RunningActivityIndicator = new ActivityIndicator {
                AutomationId = "RunningActivityIndicator",
                Color = (Color)GetStaticResource("Highlight"),
                Style = (Style)GetStaticResource("LocationActivityIndicator"),
                IsRunning = true,
                Triggers = {
                    CreateAccuracyAchievedTrigger(typeof(ActivityIndicator), ActivityIndicator.ColorProperty),
                    new DataTrigger(typeof(ActivityIndicator)) {
                        Binding = new Binding("LocationStatusData.LocationRunning"),
                        Value = "False",
                        Setters = {
                            new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                            new Setter { Property = ActivityIndicator.IsRunningProperty, Value = false }
                        }
                    }
                }
            };
            CurrentAccuracyValue = new Label {
                AutomationId = "CurrentAccuracyValue",
                Style = (Style)GetStaticResource("LabelLocationValue"),
                TextColor = (Color)GetStaticResource("Highlight"),
                Triggers = { CreateAccuracyAchievedTrigger(typeof(Label), Label.TextColorProperty) }
            };
            CurrentAccuracyValue.SetBinding(Label.TextProperty, "LocationStatusData.StringCurrentAccuracy");
            var currentAccuracyStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { CurrentAccuracyLabel, RunningActivityIndicator, CurrentAccuracyValue }
            };

            RequiredAccuracyLabel = new Label {
                AutomationId = "RequiredAccuracyLabel",
                Text = StringResources.location_required_accuracy,
                TextColor = (Color)GetStaticResource("Highlight"),
                Triggers = { CreateAccuracyAchievedTrigger(typeof(Label), Label.TextColorProperty) }
            };
            RequiredAccuracyValue = new Label {
                AutomationId = "RequiredAccuracyValue",
                Style = (Style)GetStaticResource("LabelLocationValue"),
                TextColor = (Color)GetStaticResource("Highlight"),
                Triggers = { CreateAccuracyAchievedTrigger(typeof(Label), Label.TextColorProperty) }
            };
            RequiredAccuracyValue.SetBinding(Label.TextProperty, "LocationStatusData.StringRequiredAccuracy");
            var requiredAccuracyStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { RequiredAccuracyLabel, RequiredAccuracyValue }
            };

            CurrentLocationInfoContainer = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Style = (Style)GetStaticResource("StackSubcontainer-Location"),
                Children = { latitudeStack, longitudeStack, currentAccuracyStack, requiredAccuracyStack }
            };

            var accuracyAchievedImage = new Image {
                Source = "ic_action_check_accent.png",
                HeightRequest = 25,
                WidthRequest = 25
            };
            accuracyAchievedImage.SetBinding(VisualElement.IsVisibleProperty, "LocationStatusData.IsAccuracyAchieved");

            InfoTextLabel = new Label {
                AutomationId = "InfoTextLabel",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)GetStaticResource("PrimaryText"),
                Triggers = {
                    CreateAccuracyAchievedTrigger(typeof(Label), Label.TextColorProperty),
                    new DataTrigger(typeof(Label)) {
                        Binding = new Binding("LocationStatusData.InfoText"),
                        Value = StringResources.location_info_location_disabled,
                        Setters = {
                            new Setter { Property = Label.TextColorProperty, Value = GetStaticResource("Highlight") }
                        }
                    }
                }
            };
            InfoTextLabel.SetBinding(Label.TextProperty, "LocationStatusData.InfoText");

            ResultInfoContainer = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)GetStaticResource("StackSubcontainer-Location"),
                Children = { accuracyAchievedImage, InfoTextLabel }
            };

            RetryButton = new Button {
                AutomationId = "RetryButton",
                Style = (Style)GetStaticResource("ButtonPrimary"),
                WidthRequest = (double)GetStaticResource("CaptureLocationButtonWidth"),
                Text = StringResources.location_buttons_retry,
                Triggers = { CreateDisabledButtonTrigger("LocationStatusData.CanRetry") }
            };
            RetryButton.Clicked += OnRetryButtonClicked;

            ContinueButton = new Button {
                AutomationId = "ContinueButton",
                Style = (Style)GetStaticResource("ButtonPrimary"),
                Padding = new Thickness(30, 0, 2, 0),
                WidthRequest = (double)GetStaticResource("CaptureLocationButtonWidth"),
                Text = StringResources.location_buttons_continue,
                Triggers = { CreateDisabledButtonTrigger("LocationStatusData.CanContinue") }
            };
            ContinueButton.Clicked += OnContinueButtonClicked;

            var continueStack = new StackLayout { Children = { ContinueButton } };
            Grid.SetRow(continueStack, 0);

            ProgressArc = new ProgressArc {
                HeightRequest = 25,
                WidthRequest = 25,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                Triggers = {
                    new DataTrigger(typeof(ProgressArc)) {
                        Binding = new Binding("LocationStatusData.CanContinue"),
                        Value = "False",
                        Setters = {
                            new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                        }
                    }
                }
            };
            Grid.SetRow(ProgressArc, 0);

            var progressStack = new StackLayout {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { ProgressArc }
            };
            Grid.SetRow(progressStack, 0);

            var buttonsGrid = new Grid { Children = { continueStack, progressStack } };

            var buttonsStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)GetStaticResource("StackSubcontainer-Location"),
                Children = { RetryButton, buttonsGrid }
            };

            var cardStack = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Children = { headerStack, CurrentLocationInfoContainer, ResultInfoContainer, buttonsStack }
            };

            var cardFrame = new Frame {
                Style = (Style)GetStaticResource("FrameCard"),
                Content = cardStack
            };

            var scrollView = new ScrollView {
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = (Color)GetStaticResource("Primary"),
                Content = cardFrame
            };

            var rootStack = new StackLayout {
                Style = (Style)GetStaticResource("StackContainer"),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                Children = { scrollView }
            };

            BaseContent.MainContent = rootStack;

            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterName(nameScope, "BaseContent", BaseContent);
            RegisterName(nameScope, "ListItemIconFrame", ListItemIconFrame);
            RegisterName(nameScope, "CurrentLocationInfoContainer", CurrentLocationInfoContainer);
            RegisterName(nameScope, "LatitudeLabel", LatitudeLabel);
            RegisterName(nameScope, "LatitudeValue", LatitudeValue);
            RegisterName(nameScope, "LongitudeLabel", LongitudeLabel);
            RegisterName(nameScope, "LongitudeValue", LongitudeValue);
            RegisterName(nameScope, "CurrentAccuracyLabel", CurrentAccuracyLabel);
            RegisterName(nameScope, "RunningActivityIndicator", RunningActivityIndicator);
            RegisterName(nameScope, "CurrentAccuracyValue", CurrentAccuracyValue);
            RegisterName(nameScope, "RequiredAccuracyLabel", RequiredAccuracyLabel);
            RegisterName(nameScope, "RequiredAccuracyValue", RequiredAccuracyValue);
            RegisterName(nameScope, "ResultInfoContainer", ResultInfoContainer);
            RegisterName(nameScope, "InfoTextLabel", InfoTextLabel);
            RegisterName(nameScope, "RetryButton", RetryButton);
            RegisterName(nameScope, "ContinueButton", ContinueButton);
            RegisterName(nameScope, "ProgressArc", ProgressArc);

            Visual = VisualMarker.Material;
            Title = StringResources.title_location;
            Content = BaseContent;
        }

        private object GetStaticResource(string key) {
            // Page-level resources win over application resources with the same key; a key absent
            // from both makes the application indexer throw.
            if (Resources.TryGetValue(key, out var value)) {
                return value;
            }
            return Application.Current.Resources[key];
        }

        private DataTrigger CreateAccuracyAchievedTrigger(Type targetType, BindableProperty colorProperty) {
            // Value is the string "True", matched against the bound boolean's text form.
            return new DataTrigger(targetType) {
                Binding = new Binding("LocationStatusData.IsAccuracyAchieved"),
                Value = "True",
                Setters = {
                    new Setter { Property = colorProperty, Value = GetStaticResource("AccentDarkText") }
                }
            };
        }

        private DataTrigger CreateDisabledButtonTrigger(string path) {
            return new DataTrigger(typeof(Button)) {
                Binding = new Binding(path),
                Value = "False",
                Setters = {
                    new Setter { Property = VisualElement.StyleProperty, Value = GetStaticResource("ButtonPrimaryDisabled") }
                }
            };
        }

        private static void RegisterName(INameScope nameScope, string name, Element element) {
            nameScope.RegisterName(name, element);
            // An existing StyleId is kept; only unset ones take the registered name.
            if (element.StyleId == null) {
                element.StyleId = name;
            }
        }
    }
}
