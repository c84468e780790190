/*
 * Builds the list-row template for calendar events on the create-appointment page. Each row is a
 * disabled ViewCell holding one horizontal StackLayout. The layout shows an alarm icon, the
 * event's Number, FromToTimes and AddressDescription, with " - " text between them. Every
 * control's style is resolved by resource key through StaticResourceExtension.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Nfield.Capi.Client.Maui.Views.Appointments;

/// <summary>
/// Create appointment Page.
/// </summary>
public partial class CreateAppointmentPage
{
    /// <summary>
    /// Template to show each listed calendar event.
    /// </summary>
    /// <returns>DataTemplate for calendar events.</returns>
    private DataTemplate LoadDataTemplate()
    {
        // The factory delegate runs for each displayed item, so every row gets its own cell,
        // layout and controls. Bindings resolve against that item's BindingContext.
        return new DataTemplate(() =>
        {
            // Every cell this template builds starts disabled, so the setting applies to all rows
            // alike.
            ViewCell view = new ViewCell
            {
                IsEnabled = false,
            };

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Colors.Transparent,
            };

            Image coupleImage = new Image();
            // The icon comes from a fixed file and is not bound, so every row shows the same image
            // whatever the item holds.
            coupleImage.SetValue(Image.SourceProperty, ImageSource.FromFile("ic_action_alarm.png"));
            // The style is looked up by key. The ServiceProvider is given the control and then the
            // containers it will sit in, innermost first, ending with this page. The cast throws
            // if the key resolves to something other than a Style.
            coupleImage.Style = (Style)(new StaticResourceExtension
            {
                Key = "ImageCalendarEventItem"
            }).ProvideValue(
                new ServiceProvider(new object[]
                {
                        coupleImage,
                        stackLayout,
                        view,
                        this
                }));

            Label numberLabel = new Label();
            // Binding paths are relative to the row's item, so the item type must expose Number,
            // FromToTimes and AddressDescription under exactly these names.
            numberLabel.SetBinding(Label.TextProperty, new Binding("Number"));
            numberLabel.Style = (Style)(new StaticResourceExtension
            {
                Key = "LabelCalendarEventItem"
            }).ProvideValue(
                new ServiceProvider(new object[]
                {
                        numberLabel,
                        stackLayout,
                        view,
                        this
                }));

            Label separatorLabel1 = new Label();
            // The separators are fixed text rather than bindings, so they appear even when a bound
            // value is empty.
            separatorLabel1.SetValue(Label.TextProperty, " - ");
            separatorLabel1.Style = (Style)(new StaticResourceExtension
            {
                Key = "LabelCalendarEventItem"
            }).ProvideValue(
                new ServiceProvider(new object[]
                {
                        separatorLabel1,
                        stackLayout,
                        view,
                        this
                }));

            Label timeLabel = new Label();
            timeLabel.SetBinding(Label.TextProperty, new Binding("FromToTimes"));
            timeLabel.Style = (Style)(new StaticResourceExtension
            {
                Key = "LabelCalendarEventItem"
            }).ProvideValue(
                new ServiceProvider(new object[]
                {
                        timeLabel,
                        stackLayout,
                        view,
                        this
                }));

            Label separatorLabel2 = new Label();
            separatorLabel2.SetValue(Label.TextProperty, " - ");
            separatorLabel2.Style = (Style)(new StaticResourceExtension
            {
                Key = "LabelCalendarEventItem"
            }).ProvideValue(
                new ServiceProvider(new object[]
                {
                        separatorLabel2,
                        stackLayout,
                        view,
                        this
                }));

            Label addressLabel = new Label();
            addressLabel.SetBinding(Label.TextProperty, new Binding("AddressDescription"));
            addressLabel.Style = (Style)(new StaticResourceExtension
            {
                Key = "LabelCalendarEventItem"
            }).ProvideValue(
                new ServiceProvider(new object[]
                {
                        addressLabel,
                        stackLayout,
                        view,
                        this
                }));

            // The order of the Add calls sets the left-to-right order of the row's parts.
            stackLayout.Children.Add(coupleImage);
            stackLayout.Children.Add(numberLabel);
            stackLayout.Children.Add(separatorLabel1);
            stackLayout.Children.Add(timeLabel);
            stackLayout.Children.Add(separatorLabel2);
            stackLayout.Children.Add(addressLabel);

            // The layout becomes the cell's content only after all six children are added and
            // styled.
            view.View = stackLayout;

            return view;
        });
    }
}
