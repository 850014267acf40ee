/*
 * Defines two attached properties that link UI elements to the shared AudioSampler.Instance.
 * Assigning a non-empty CurrentVoice pushes that voice into the sampler. Setting InterruptOnFocus
 * to true hooks the element's GotFocus event so that gaining focus stops playback, and setting it
 * to false unhooks it. The Get and Set pairs are the accessors WPF expects for attached
 * properties.
 */
using GetVoices.Models;
using System.Windows;

namespace GetVoices.ViewModels.Behaviors
{
    static class AudioSamplerBehavior
    {
        public static string GetCurrentVoice(DependencyObject obj)
        {
            return (string)obj.GetValue(CurrentVoiceProperty);
        }

        public static bool GetInterruptOnFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(InterruptOnFocusProperty);
        }

        public static void SetCurrentVoice(DependencyObject obj, string value)
        {
            obj.SetValue(CurrentVoiceProperty, value);
        }

        public static void SetInterruptOnFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(InterruptOnFocusProperty, value);
        }

        private static void InterruptAudioSample(object sender, RoutedEventArgs e)
        {
            AudioSampler.Instance.Stop();
        }

        private static void OnCurrentVoiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var voice = (string)e.NewValue;
            // Null or empty values are ignored, so clearing the property keeps the sampler's
            // previous voice rather than resetting it.
            if (!string.IsNullOrEmpty(voice))
            {
                AudioSampler.Instance.CurrentVoice = voice;
            }
        }

        private static void OnInterruptOnFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElement targets get the focus hook; for any other DependencyObject the
            // setting has no effect.
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                bool interruptOnFocus = (bool)e.NewValue;
                // The callback runs only when the value actually changes, so setting true twice
                // does not subscribe the handler twice.
                if (interruptOnFocus)
                {
                    element.GotFocus += InterruptAudioSample;
                }
                else
                    element.GotFocus -= InterruptAudioSample;
            }
        }

        /// <summary>
        /// The default is null, so the change callback first runs when a real voice is assigned.
        /// </summary>
        public static readonly DependencyProperty CurrentVoiceProperty =
            DependencyProperty.RegisterAttached("CurrentVoice", typeof(string), typeof(AudioSamplerBehavior), new PropertyMetadata(null, OnCurrentVoiceChanged));

        public static readonly DependencyProperty InterruptOnFocusProperty =
            DependencyProperty.RegisterAttached("InterruptOnFocus", typeof(bool), typeof(AudioSamplerBehavior), new PropertyMetadata(false, OnInterruptOnFocusChanged));
    }
}
