using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TorvaNia.Base.Controllers;
using TorvaNia.Base.i18n;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services;
using static TorvaNia.Base.Services.Diagnostics;
using TorvaNia.Base.ViewModels;
using Xamarin.Forms;
using Task = System.Threading.Tasks.Task;
#if __IOS__
using View = Xamarin.Forms.View;
#endif
namespace TorvaNia.Base.UIControls
{
	public partial class MenuA : Xamarin.Forms.ContentView, IMenu
   {
      public event EventHandler<AnimateMenuEventArgs> BeginHide;
      public event EventHandler<AnimateMenuEventArgs> FinishedHide;
      public event EventHandler<AnimateMenuEventArgs> BeginShow;
      public event EventHandler<AnimateMenuEventArgs> FinishedShow;

      public double MenuHeight;
      public double MenuWidth;

      public uint AnimateDuration = 400;
      bool IsBusy;

      SemaphoreSlim semaphore = new SemaphoreSlim(1);

      Xamarin.Forms.StackLayout MenuLayout;

      List<ProcessMenuItemViewModel> ItemViewModels = new List<ProcessMenuItemViewModel>();

      public MenuA()
      {
         InitializeComponent();

         Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(Menu, Xamarin.Forms.AbsoluteLayoutFlags.None);
         var topBarHeight = GetTopBarHeight();
         MenuHeight = Screen.Height - topBarHeight;
         MenuWidth = 0.7 * Screen.Width;

         Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(Menu, new Xamarin.Forms.Rectangle(0, topBarHeight, Screen.Width, MenuHeight));

         Xamarin.Forms.StackLayout layout = new Xamarin.Forms.StackLayout();
         layout.Children.Add(MenuLayout = GenerateMenu());
         Menu.Content = layout;

         Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(Overlay, Xamarin.Forms.AbsoluteLayoutFlags.None);
         Overlay.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["MenuAOverlayStyle"];
         Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(Overlay, new Xamarin.Forms.Rectangle(0, topBarHeight, Screen.Width, MenuHeight));

         Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(StaticTitleBar, Xamarin.Forms.AbsoluteLayoutFlags.None);
         Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(StaticTitleBar, new Xamarin.Forms.Rectangle(0, 0, Screen.Width, topBarHeight));

         Xamarin.Forms.TapGestureRecognizer ClickTitleBarActionArea = new Xamarin.Forms.TapGestureRecognizer();
         ClickTitleBarActionArea.Tapped += async (s, e) =>
         {
            if (IsBusy) return;

            await HideMenu();
         };

         Overlay.GestureRecognizers.Add(ClickTitleBarActionArea);
         Menu.GestureRecognizers.Add(ClickTitleBarActionArea);
         StaticTitleBar.GestureRecognizers.Add(ClickTitleBarActionArea);
         TitleBarMenuLogo.GestureRecognizers.Add(ClickTitleBarActionArea);
      }

      public async Task ShowMenu()
      {
         if (semaphore.CurrentCount == 0)
         {
            System.Console.WriteLine("SEMAPHORE EARLY EXIT SHOW SIDE MENU");
            return;
         }

         await semaphore.WaitAsync();

         IsBusy = true;

         UpdateActiveSideMenuTab();

         if (BeginShow != null)
         {
            var args = new AnimateMenuEventArgs();
            args.Animate = true;
            args.Duration = AnimateDuration;
            args.FromX = 0;
            args.FromY = 0;
            args.ToX = 0;
            args.ToY = MenuHeight;
            BeginShow.Invoke(this, args);
         }

         Menu.TranslationY = -MenuHeight;

         await Task.WhenAll(
            TitleBarMenuLogo.RotateTo(90, AnimateDuration),
            Menu.TranslateTo(0, 0, AnimateDuration, Xamarin.Forms.Easing.SinInOut));

         IsBusy = false;

         if (FinishedShow != null)
         {
            FinishedShow.Invoke(this, null);
         }

         semaphore.Release();
      }

      public async Task HideMenu(bool animate = true)
      {
         if (semaphore.CurrentCount == 0)
         {
            System.Console.WriteLine("SEMAPHORE EARLY EXIT HIDE SIDE MENU");
            return;
         }

         await semaphore.WaitAsync();

         IsBusy = true;

         if (this.BeginHide != null)
         {
            var args = new AnimateMenuEventArgs();
            args.Animate = animate;
            args.Duration = AnimateDuration;
            args.FromX = 0;
            args.FromY = MenuHeight;
            args.ToX = 0;
            args.ToY = 0;
            BeginHide.Invoke(this, args);
         }

         hideActivityIndicator();

         if (animate)
         {
            await Task.WhenAll(
               TitleBarMenuLogo.RotateTo(0, AnimateDuration),
               Menu.TranslateTo(0, -MenuHeight, AnimateDuration, Xamarin.Forms.Easing.SinInOut));
         }
         else
         {
            TitleBarMenuLogo.Rotation = 0;
            Menu.TranslationX = 0;
            Menu.TranslationY = -MenuHeight;
         }

         IsBusy = false;

         if (FinishedHide != null)
         {
            FinishedHide.Invoke(this, null);
         }

         semaphore.Release();
      }

      public bool GetIsBusy()
      {
         return IsBusy;
      }

      public async Task ItemClicked(AppProcess item)
      {
         System.Console.WriteLine("SideMenu item clicked: " + item.Title);

         Analytics.LogInfo("SideMenu_Clicked", "Side menu " + item.Title + " clicked");

         if (IsBusy) return;

         if (NavController.IsShowActivityIndicatorProcess(item.ActionType))
         {
            await ShowActivityIndicator(
               async () =>
               {
                  await NavController.StartAProcess(item);
               }
            );
         }
         else
         {
            await NavController.StartAProcess(item);
         }
      }

      public void UpdateLoggedInStatus()
      {
         if (!Features.IsEnableRxAccount) return;

         foreach (var itemViewModel in ItemViewModels)
         {
            itemViewModel.Init();
         }
      }

      public void UpdateActiveSideMenuTab()
      {
         foreach (var itemViewModel in ItemViewModels)
         {
            itemViewModel.UpdateActiveSideMenuTab();
         }
      }

      public Xamarin.Forms.StackLayout GenerateMenu()
      {
         List<AppProcess> processes = HomeController.GetSideMenuItems();

         Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout();
         stackLayout.Spacing = 1;
         stackLayout.BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["MenuAItemSeparatorColor"];

         string group = "";
         if (processes.Count > 0)
         {
            group = processes[0].DrawerGroup;
         }

         for (int i = 0; i < processes.Count; i++)
         {
            if (group != processes[i].DrawerGroup)
            {
               stackLayout.Children.Add(GetMenuGroupView(processes[i]));
               group = processes[i].DrawerGroup;
            }

            stackLayout.Children.Add(GetMenuItemView(processes[i]));
         }

         return stackLayout;
      }


      public Xamarin.Forms.View GetMenuItemView(AppProcess item)
      {
         ProcessMenuItem processMenuItem = new ProcessMenuItem(item);
         this.ItemViewModels.Add(processMenuItem.BindingContext as ProcessMenuItemViewModel);
         var ClickMenuItem = new Xamarin.Forms.TapGestureRecognizer();
         ClickMenuItem.Tapped += async (s, e) =>
         {
            if (IsBusy) return;

            await ItemClicked(item);
         };

         processMenuItem.Content.GestureRecognizers.Add(ClickMenuItem);

         string elementDescription = !string.IsNullOrEmpty(item.CustomLabel) ? item.CustomLabel : AppResources.Get("SideMenu_" + item.Title);
         processMenuItem.SetValue(Xamarin.Forms.AutomationProperties.NameProperty, elementDescription);
         processMenuItem.SetValue(Xamarin.Forms.AutomationProperties.HelpTextProperty, AppResources.Get("Btn_HelpProperty"));
         processMenuItem.SetValue(Xamarin.Forms.AutomationProperties.IsInAccessibleTreeProperty, true);

         return processMenuItem;
      }

      public Xamarin.Forms.View GetMenuGroupView(AppProcess item)
      {
         Xamarin.Forms.StackLayout stackLayout = new Xamarin.Forms.StackLayout();
         stackLayout.VerticalOptions = Xamarin.Forms.LayoutOptions.Fill;
         stackLayout.HorizontalOptions = Xamarin.Forms.LayoutOptions.Fill;
         stackLayout.BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["MenuAGroupBackgroundColor"];
         stackLayout.Padding = new Xamarin.Forms.Thickness(20, 0);
         stackLayout.HeightRequest = 5;

         return stackLayout;
      }

      public int GetTopBarHeight()
      {
         int topHeight = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? (int)Screen.iOSStatusBarHeight : 0;

         Xamarin.Forms.Style style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["TitleBarStyle"];
         foreach (var setter in style.Setters)
         {
            if (setter.Property == Xamarin.Forms.VisualElement.HeightRequestProperty)
            {
               topHeight += SafeConvert.ToInt(setter.Value);
            }
         }

         return topHeight;
      }

      void SetupActivityIndicator()
      {
         AlertPopup.AlertShowed += (object source, EventArgs args) =>
         {
            hideActivityIndicator();
         };
         DialogPopup.DialogShowed += (object source, EventArgs args) =>
         {
            hideActivityIndicator();
         };
      }

      void showActivityIndicator()
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            ActivitySpinner.IsVisible = true;
         });
      }

      void hideActivityIndicator()
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            ActivitySpinner.IsVisible = false;
         });
      }

      public async Task ShowActivityIndicator(Func<Task> a, string alertTitle = null)
      {
         if (ThreadsControl.IsOnMainThread)
         {
            await showActivityIndicator(a, alertTitle);
         }
         else
         {
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
            {
               await showActivityIndicator(a, alertTitle);
            });
         }
      }

      async Task showActivityIndicator(Func<Task> a, string alertTitle = null)
      {
         try
         {
            showActivityIndicator();

            await a.Invoke();
            hideActivityIndicator();
         }
         catch (UserException e)
         {
            Analytics.LogException(e);

            hideActivityIndicator();

            alertTitle = alertTitle ?? e.Title;
            await ShowAlert(alertTitle, e.Message, null);
         }
         catch (Exception e)
         {
            Analytics.LogException(e);

            hideActivityIndicator();

            UserException.TranslateException(e, out string tempTitle, out string tempMessage);

            alertTitle = alertTitle ?? tempTitle;
            await ShowAlert(alertTitle, tempMessage, null);
         }
      }

      public async Task<bool> ShowDialog(string title, string message, string yesBtnTitle = null, string noBtnTitle = null)
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            DialogPopup.Reset();
            var messageLabel = new Xamarin.Forms.Label();
            messageLabel.Text = message;
            messageLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
            messageLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;

            DialogPopup.Set(title, messageLabel, yesBtnTitle, noBtnTitle);
         });

         var ret = await DialogPopup.GetAnswer();

         return ret;
      }

      public async Task<bool> ShowDialog(string title, Xamarin.Forms.View messageView, string yesBtnTitle = null, string noBtnTitle = null)
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            DialogPopup.Reset();
            DialogPopup.Set(title, messageView, yesBtnTitle, noBtnTitle);
         });

         var ret = await DialogPopup.GetAnswer();

         return ret;
      }

      public async Task<bool> ShowDialogWithIcon(string title, string message, string imageSource, string yesBtnTitle = null, string noBtnTitle = null)
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            DialogPopup.Reset();

            var messageLabel = new Xamarin.Forms.Label();
            messageLabel.Text = message;
            messageLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
            messageLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;

            DialogPopup.SetWithIcon(title, messageLabel, imageSource, yesBtnTitle, noBtnTitle);
         });

         var ret = await DialogPopup.GetAnswer();

         return ret;
      }

      public async Task ShowAlert(string title, string message, string okBtnTitle = null)
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            AlertPopup.Reset();
            var messageLabel = new Xamarin.Forms.Label();
            messageLabel.Text = message;
            messageLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
            messageLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;

            AlertPopup.Set(title, messageLabel, okBtnTitle);
         });

         await AlertPopup.WaitAnswer();
      }

      public async Task ShowAlertWithIcon(string title, string message, string imageSource, string okBtnTitle = null)
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            AlertPopup.Reset();
            var messageLabel = new Xamarin.Forms.Label();
            messageLabel.Text = message;
            messageLabel.Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["DialogMessageStyle"];
            messageLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;

            AlertPopup.SetWithIcon(title, messageLabel, imageSource, okBtnTitle);
         });

         await AlertPopup.WaitAnswer();
      }

      public async Task ShowAlert(string title, Xamarin.Forms.View messageView, string okBtnTitle = null)
      {
         ThreadsControl.EnsureUIThread(() =>
         {
            AlertPopup.Reset();
            AlertPopup.Set(title, messageView, okBtnTitle);
         });

         await AlertPopup.WaitAnswer();
      }
   }
}
