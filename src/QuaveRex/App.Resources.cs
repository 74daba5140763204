/*
 * Builds the app's resources in code: it merges two XAML dictionaries, adds implicit styles that
 * give custom views their control templates, stores two stepper arrays, and makes the Android
 * window resize for the soft keyboard.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Misalio.Views;

namespace QuaveRex;

public partial class App : Application
{
	private void InitializeComponent()
	{
		var resources = new ResourceDictionary();
		Resources = resources;

		resources.MergedDictionaries.Add(LoadDictionary("Resources/Styles/Colors.xaml"));
		resources.MergedDictionaries.Add(LoadDictionary("Resources/Styles/Styles.xaml"));

		var labelStyle = new Style(typeof(Label));
		labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.Black });
		resources.Add(labelStyle);

		resources.Add(CreateTemplatedStyle(typeof(TextBox), new TextBoxTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(PickerButton), new PickerButtonTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(PickerMiniButton), new PickerMiniButtonTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(PickerDialog), new PickerDialogTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(BorderSecondary), new BorderSecondaryTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(ButtonSecondary), new ButtonSecondaryTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(ButtonPrimary), new ButtonPrimaryTemplate { root = this }.LoadDataTemplate));

		resources.Add("StepperBackgroundCssArray", new object[]
		{
			"background:#F2F2F2;border-radius:3px;",
			"background:#F2F5FA;border-radius:3px;"
		});
		resources.Add("StepperButtonColorArray", new object[]
		{
			Color.FromArgb("#52BEFF"),
			Color.FromArgb("#C1C1C1")
		});

		resources.Add(CreateTemplatedStyle(typeof(CheckboxImage), new CheckboxImageTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(DialogBox), new DialogBoxTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(Loading), new LoadingTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(LoadingWithText), new LoadingWithTextTemplate { root = this }.LoadDataTemplate));
		resources.Add(CreateTemplatedStyle(typeof(PopupWithTitleAndText), new PopupWithTitleAndTextTemplate { root = this }.LoadDataTemplate));

		var toastStyle = new Style(typeof(ToastView));
		toastStyle.Setters.Add(new Setter { Property = VisualElement.InputTransparentProperty, Value = true });
		toastStyle.Setters.Add(CreateTemplateSetter(new ToastViewTemplate { root = this }.LoadDataTemplate));
		resources.Add(toastStyle);

		resources.Add(CreateTemplatedStyle(typeof(NoInternet), new NoInternetTemplate { root = this }.LoadDataTemplate));

		SetValue(
			Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.Application.WindowSoftInputModeAdjustProperty,
			Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize);
	}

	private static ResourceDictionary LoadDictionary(string path)
	{
		var dictionary = new ResourceDictionary();
		dictionary.SetAndLoadSource(
			new Uri(path + ";assembly=QuaveRex", UriKind.RelativeOrAbsolute),
			path,
			typeof(App).Assembly,
			null);
		return dictionary;
	}

	private static Style CreateTemplatedStyle(Type targetType, Func<object> loadTemplate)
	{
		var style = new Style(targetType);
		style.Setters.Add(CreateTemplateSetter(loadTemplate));
		return style;
	}

	private static Setter CreateTemplateSetter(Func<object> loadTemplate)
	{
		// The template keeps the loader delegate and calls it for each templated view, so views do
		// not share template content.
		return new Setter
		{
			Property = TemplatedView.ControlTemplateProperty,
			Value = new ControlTemplate(loadTemplate)
		};
	}
}
