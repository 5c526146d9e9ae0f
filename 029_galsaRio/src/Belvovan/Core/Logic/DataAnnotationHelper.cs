/*
 * Extension methods that check an IValidatedModel against ValidationAttribute annotations, plus a
 * validation attribute for arrays. The attributes come from the class named by a
 * MetadataTypeAttribute on the model's type, or from the model's own type when there is none, but
 * the values are always read from the instance. GetErrorMessages collects failure messages from
 * three sources in order: annotated properties, then annotated public fields that have no property
 * of the same name, then the model's own Validate(). IsValidEx runs the same three checks but
 * stops at the first failure, and IsValid simply forwards to it.
 */
using Belvovan.Core.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reflection;


namespace Belvovan.Core.Logic
{
    public static class ExtensionMethod
    {
        public static IEnumerable<string> GetErrorMessages(this IValidatedModel instance)
        {
            // Because inherit is true, a MetadataTypeAttribute declared on a base class also
            // counts, and only the first one found is used.
            var model = instance.GetType().GetCustomAttributes(typeof(MetadataTypeAttribute), true).OfType<MetadataTypeAttribute>().FirstOrDefault();

            var modelType = model != null ? model.MetadataClassType : instance.GetType();

            // Attributes come from the metadata class's properties, but values come from the
            // instance's properties, so the join on Name pairs them; a metadata property with no
            // same-named instance property is silently skipped.
            var typeProperties = TypeDescriptor.GetProperties(modelType).Cast<PropertyDescriptor>();
            var properties = TypeDescriptor.GetProperties(instance.GetType()).Cast<PropertyDescriptor>();
            // Every failing attribute yields one message, so a property with two failing
            // attributes gives two entries. FormatErrorMessage receives an empty name, so a
            // message template that uses {0} shows no property name.
            var modelPropertiesValidationErrorMessages =
                (from property in typeProperties
                 join modelProp in properties on property.Name equals modelProp.Name
                 from attribute in property.Attributes.OfType<ValidationAttribute>()
                 where !attribute.IsValid(modelProp.GetValue(instance))
                 select attribute.FormatErrorMessage(string.Empty)).ToList();

            // Public fields of the metadata type carrying ValidationAttribute are checked only
            // when no property of that name exists, so one name is never validated twice; the
            // value is read from the instance's public field of that name, and the check is
            // skipped when the instance has no such field.
            var modelTypeFieldValidationErrorMessages = (from e in modelType.GetFields().SelectMany(item => item.GetCustomAttributes(typeof(ValidationAttribute), true), (item, attribute) => new { item, attribute })
                                                         where typeProperties.Where(tp => tp.Name == e.item.Name).Count() == 0
                                                         let instanceField = instance.GetType().GetField(e.item.Name)
                                                         where instanceField != null && !((ValidationAttribute)e.attribute).IsValid(instanceField.GetValue(instance))
                                                         select ((ValidationAttribute)e.attribute).FormatErrorMessage(string.Empty)).ToList();

            // Field messages are appended after property messages, so the result is ordered as
            // properties, then fields, then Validate() output.
            if (modelTypeFieldValidationErrorMessages != null) modelPropertiesValidationErrorMessages.AddRange(modelTypeFieldValidationErrorMessages);

            // A null result from Validate() means no custom errors and adds nothing.
            var customValidationErrorMessages = instance.Validate();

            if (customValidationErrorMessages != null) modelPropertiesValidationErrorMessages.AddRange(customValidationErrorMessages);

            return modelPropertiesValidationErrorMessages;
        }

        public static bool IsValidEx(this IValidatedModel instance)
        {
            // Builds the same metadata lookup as GetErrorMessages, so IsValidEx returns true
            // exactly when GetErrorMessages would return an empty list.
            var model = instance.GetType().GetCustomAttributes(typeof(MetadataTypeAttribute), true).OfType<MetadataTypeAttribute>().FirstOrDefault();

            var modelType = model != null ? model.MetadataClassType : instance.GetType();

            var typeProperties = TypeDescriptor.GetProperties(modelType).Cast<PropertyDescriptor>();
            var properties = TypeDescriptor.GetProperties(instance.GetType()).Cast<PropertyDescriptor>();
            // FirstOrDefault() yields null when no property fails, and the field check
            // continues.
            var modelPropertiesProblem = (from property in typeProperties
                                          join modelProp in properties on property.Name equals modelProp.Name
                                          from attribute in property.Attributes.OfType<ValidationAttribute>()
                                          where !attribute.IsValid(modelProp.GetValue(instance))
                                          select property).FirstOrDefault();
            // Returning here means the field checks and Validate() are never run once a property
            // annotation fails.
            if (modelPropertiesProblem != null)
            {
                return false;
            }

            // The same FirstOrDefault() pattern applies here: no failing field means the
            // check falls through to Validate().
            var modelTypeFieldProblem = (from e in modelType.GetFields().SelectMany(item => item.GetCustomAttributes(typeof(ValidationAttribute), true), (item, attribute) => new { item, attribute })
                                         where typeProperties.Where(tp => tp.Name == e.item.Name).Count() == 0
                                         let instanceField = instance.GetType().GetField(e.item.Name)
                                         where instanceField != null && !((ValidationAttribute)e.attribute).IsValid(instanceField.GetValue(instance))
                                         select e.item).FirstOrDefault();

            if (modelTypeFieldProblem != null)
            {
                return false;
            }

            var result = instance.Validate();
            // Both a null result and an empty result from Validate() count as valid.
            if (result != null && result.Count > 0)
            {
                return false;

            }


            return true;
        }

        public static bool IsValid(this IValidatedModel model)
        {
            return IsValidEx(model);
        }
    }

    /// <summary>
    /// Accepts only non-empty arrays: null, non-array values such as List&lt;T&gt;, and zero-length
    /// arrays all fail. For example, new int[0] fails and new[] { 1 } passes; a new int[2, 0] also
    /// fails, because Length counts the elements across all dimensions.
    /// </summary>
    public class ArrayHasValueAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            if (value!= null && value.GetType().IsArray && ((Array)value).Length > 0)
            {
                return true;
            }
            return false;
        }
    }
}
