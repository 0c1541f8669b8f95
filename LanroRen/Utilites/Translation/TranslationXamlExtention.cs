/*
 * Defines XAML attached properties that translate a string property of a control in place. Setting
 * Translate, TranslationKey or TranslationTarget runs the shared translate routine. That routine
 * reads the target property (Text by default) by reflection and keeps its first value as
 * OriginalValue. It uses that value as the key when none is given, then writes back the result of
 * TranslationModule.GetInstance().Translate. Changing OriginalValue alone triggers nothing.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace LanroRen.Utilites.Translation
{
    public class TranslationXamlExtension
    {
        //Translate
        public static readonly BindableProperty TranslateProperty = BindableProperty.CreateAttached("Translate", typeof(bool),
            typeof(TranslationXamlExtension), true, BindingMode.OneWay, null, TranslateChanged);

        public static void SetTranslate(BindableObject attached, bool value)
        {
            attached.SetValue(TranslateProperty, value);
        }

        public static bool GetTranslate(BindableObject attached)
        {
            return (bool)attached.GetValue(TranslateProperty);
        }

        /// <summary>
        /// Translate defaults to true, so the other properties translate even when Translate is
        /// never set. Setting it to false stops later translations but leaves any text already
        /// written.
        /// </summary>
        private static void TranslateChanged(BindableObject attached, object oldValue, object newValue)
        {
            translate(attached);
        }

        //TranslationKey
        public static readonly BindableProperty TranslationKeyProperty = BindableProperty.CreateAttached("TranslationKey", typeof(string),
            typeof(TranslationXamlExtension), null, BindingMode.OneWay, null, TranslationKeyChanged);

        public static void SetTranslationKey(BindableObject attached, string value)
        {
            attached.SetValue(TranslationKeyProperty, value);
        }

        public static string GetTranslationKey(BindableObject attached)
        {
            return (string)attached.GetValue(TranslationKeyProperty);
        }

        private static void TranslationKeyChanged(BindableObject attached, object oldValue, object newValue)
        {
            translate(attached);
        }

        //OriginalValue
        public static readonly BindableProperty OriginalValueProperty = BindableProperty.CreateAttached("OriginalValue", typeof(string),
            typeof(TranslationXamlExtension), null, BindingMode.OneWay, null, OriginalValueChanged);

        public static void SetOriginalValue(BindableObject attached, string value)
        {
            attached.SetValue(OriginalValueProperty, value);
        }

        public static string GetOriginalValue(BindableObject attached)
        {
            return (string)attached.GetValue(OriginalValueProperty);
        }

        /// <summary>
        /// Writes to OriginalValue, including the one made inside translate, do not run the
        /// translation again.
        /// </summary>
        private static void OriginalValueChanged(BindableObject attached, object oldValue, object newValue)
        {
        }

        //TranslationTarget
        public static readonly BindableProperty TranslationTargetProperty = BindableProperty.CreateAttached("TranslationTarget", typeof(string),
            typeof(TranslationXamlExtension), null, BindingMode.OneWay, null, TranslationTargetChanged);

        public static void SetTranslationTarget(BindableObject attached, string value)
        {
            attached.SetValue(TranslationTargetProperty, value);
        }

        public static string GetTranslationTarget(BindableObject attached)
        {
            return (string)attached.GetValue(TranslationTargetProperty);
        }

        private static void TranslationTargetChanged(BindableObject attached, object oldValue, object newValue)
        {
            translate(attached);
        }

        //Logik
        private static void translate(BindableObject attached)
        {
            if (attached == null)
            {
                return;
            }

            if (!GetTranslate(attached))
            {
                return;
            }

            var translationKey = GetTranslationKey(attached);
            // Without an explicit target the Text property is used, so translationTarget is never
            // null below. The following check only returns early when the key is empty and the
            // target was set to an empty string.
            var translationTarget = GetTranslationTarget(attached) ?? "Text";

            if (string.IsNullOrEmpty(translationKey) && string.IsNullOrEmpty(translationTarget))
            {
                return;
            }

            var originalValue = GetOriginalValue(attached);

            var bindableType = attached.GetType();
            // The property is looked up on the control's runtime type; for example, a Label with
            // no target resolves its public Text property.
            var translationProperty = bindableType.GetRuntimeProperty(translationTarget);

            // Only string properties can receive a translation; any other type throws.
            if (translationProperty.PropertyType != typeof(string))
            {
                throw new Exception("Translation Xaml Extension: Target property has to be String type");
            }

            var tempOriginalValue = (string)translationProperty.GetValue(attached);

            // The first run captures the property's current value as OriginalValue. Later runs
            // then keep that text instead of replacing it with an already translated one.
            if (!string.IsNullOrEmpty(translationTarget) && string.IsNullOrEmpty(originalValue))
            {
                originalValue = tempOriginalValue;
                SetOriginalValue(attached, tempOriginalValue);
            }

            // With no key, the original text itself becomes the key and is stored. For example, a
            // Label with Text "Save" is looked up under "Save". Storing the key fires
            // TranslationKeyChanged, which runs translate again before this call continues.
            if (string.IsNullOrEmpty(translationKey) && !string.IsNullOrEmpty(originalValue))
            {
                translationKey = originalValue;
                SetTranslationKey(attached, translationKey);
            }

            if (string.IsNullOrEmpty(translationKey))
            {
                return;
            }

            // The module's current language is used, and the result, including the "id:key" form
            // for a missing key, replaces the target property's value.
            var translation = TranslationModule.GetInstance().Translate(translationKey, originalValue);

            translationProperty.SetValue(attached, translation);
        }
    }
}
