/*
 * Two attached properties for WPF focus handling. DynamicLabel links a control to a TextBlock:
 * while the control has focus, the label is focused for 100 ms and then focus returns to the
 * control. This happens once 250 ms after the control loads and again whenever the label raises
 * TargetUpdated. HasInitialFocus set to true focuses the element when its window first renders, or
 * on Loaded if it is not yet in a window. Both act only on FrameworkElements, and setting either
 * back to its default does nothing.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GetVoices.ViewModels.Behaviors
{
  internal class FocusBehavior
  {
    /***********************************************************************/
    public static readonly DependencyProperty DynamicLabelProperty =
      DependencyProperty.RegisterAttached ("DynamicLabel", typeof (TextBlock),
                                           typeof (FocusBehavior),
                                           new PropertyMetadata (null, OnDynamicLabelChanged));

    /********************************************************************/
    public static TextBlock GetDynamicLabel (DependencyObject obj)
    {
      return (TextBlock) obj.GetValue (DynamicLabelProperty);
    }

    /********************************************************************/
    public static void SetDynamicLabel (DependencyObject obj, TextBlock value)
    {
      obj.SetValue (DynamicLabelProperty, value);
    }

    /***********************************************************************/
    private static void OnDynamicLabelChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FrameworkElement control = d as FrameworkElement;
      if (control != null)
      {
        TextBlock textBlock = e.NewValue as TextBlock;
        if (textBlock != null)
        {
          control.Loaded += async (sender, args) =>
          {
            await Task.Delay (250);
            await BrieflyFocusTextBlockAsync (control, textBlock);
          };
          // TargetUpdated is raised only by bindings that set NotifyOnTargetUpdated, so the label
          // is refocused each time such a binding writes a new value.
          textBlock.TargetUpdated += async (sender, args) => await BrieflyFocusTextBlockAsync (control, textBlock);
        }
      }
    }

    /***********************************************************************/
    private static async Task BrieflyFocusTextBlockAsync (FrameworkElement control, TextBlock textBlock)
    {
      if (control.IsFocused)
      {
        var focusVisualStyle = textBlock.FocusVisualStyle;
        // The focus visual is hidden while the label holds focus and restored after focus returns
        // to the control, so the hop is not drawn.
        textBlock.FocusVisualStyle = null;
        textBlock.Focus ();
        await Task.Delay (100);
        control.Focus ();
        textBlock.FocusVisualStyle = focusVisualStyle;
      }
    }

    /***********************************************************************/
    public static readonly DependencyProperty HasInitialFocusProperty =
      DependencyProperty.RegisterAttached ("HasInitialFocus", typeof (bool), typeof (FocusBehavior), 
                                           new PropertyMetadata (false, OnHasInitialFocusChanged));

    /***********************************************************************/
    public static bool GetHasInitialFocus (DependencyObject obj)
    {
      return (bool) obj.GetValue (HasInitialFocusProperty);
    }

    /***********************************************************************/
    public static void SetHasInitialFocus (DependencyObject obj, bool value)
    {
      obj.SetValue (HasInitialFocusProperty, value);
    }

    /***********************************************************************/
    private static void OnHasInitialFocusChanged (DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      FrameworkElement control = d as FrameworkElement;
      if (control != null)
      {
        bool hasInitialFocus = (bool) e.NewValue;
        if (hasInitialFocus)
        {            
          // GetWindow returns null when the element is not yet part of a window, so the Loaded
          // fallback covers that case.
          Window window = Window.GetWindow (control);
          if (window != null)
          {
            window.ContentRendered += (o, args) =>
            {
              // This require special handling to get the focus rectangle 
              // to come up around the list box itself
              ListBox listBox = control as ListBox;
              if (listBox != null && listBox.Items.Count > 0)
              {                
                // Items may hold data objects, so the ListBoxItem wrapping item 0 comes from the
                // ItemContainerGenerator; an empty list falls through to focusing the ListBox
                // itself.
                ListBoxItem firstLbItem = (ListBoxItem) listBox.ItemContainerGenerator.ContainerFromIndex (0);
                firstLbItem.Focus ();
              }
              else
              {
                control.Focus ();                
              }              
            };
          }
          else
          {
            control.Loaded += (o, args) => { control.Focus (); };
          }
        }
      }
    }
  }
}
