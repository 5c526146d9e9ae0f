using System;


using Microsoft.SharePoint;
using Belvovan.SPObjects;
using Microsoft.SharePoint.Taxonomy;
namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// Wrapper class for SPField
    /// </summary>
    public class CPField :IxcCPField
    {
       /// <summary>
       /// Every member reads or writes through this one SPField, so setters change only that
       /// in-memory object until Update is called.
       /// </summary>
       SPField field;
       /// <summary>
       /// Initialize the  CPField
       /// </summary>
       /// <param name="field"></param>
        public CPField(SPField field)
        {
            this.field = field;
        }
        /// <summary>
        /// Get the id of SPField
        /// </summary>
        public Guid Id { get { return field.Id; } }
        /// <summary>
        /// Get the source id of SPField
        /// </summary>
        public string SourceId { get { return field.SourceId; } }
        /// <summary>
        /// Get or set the title of SPField
        /// </summary>
        public string Title { get { return field.Title; } set { this.field.Title = value; } }

        public string InternalName { get { return field.InternalName; } }
        /// <summary>
        /// Return SPFieldType
        /// </summary>
        public SPFieldType FieldType { get { return field.Type; } }
        /// <summary>
        /// Return string of SPFieldType
        /// </summary>
        public string TypeAsString { get { return field.TypeAsString; } }
        /// <summary>
        /// Indicats if the field visible in the list settings page
        /// </summary>
        public bool? ShowInListSettings { get { return field.ShowInListSettings; } }
        /// <summary>
        /// Returns flag if this field is readonly.
        /// </summary>
        public bool ReadOnlyField { get { return field.ReadOnlyField; } }
        /// <summary>
        /// Indicate if the field can be re-ordered in UI
        /// </summary> 
        public bool Reorderable { get { return field.Reorderable; } }
        
        /// <summary>
        /// Flag to indicate whether the field is hidden
        /// </summary>
        public bool Hidden { get { return field.Hidden; } }
        /// <summary>
        /// Get or set if can allow Deletion this SPfield
        /// </summary>
        public bool? AllowDeletion { get { return this.field.AllowDeletion; } set { this.field.AllowDeletion = value; } }
        /// <summary>
        /// Get or set if the field is sealed
        /// </summary>
        public bool Sealed { get { return this.field.Sealed; } set { this.field.Sealed = value; } }
        /// <summary>
        /// Get the original SPField object
        /// </summary>
        public SPField GetField()
        {
            // Hands out the same SPField instance this wrapper holds, so changes made through it
            // are shared with this wrapper.
            return field;
        }
        /// <summary>
        /// Get or set the schema xml for SPField
        /// </summary>
        public string SchemaXml { get { return field.SchemaXml; } set { this.field.SchemaXml = value; } }
        /// <summary>
        /// Get the short description for SPField
        /// </summary>
        public string TypeShortDescription { get { return field.TypeShortDescription; } }
        /// <summary>
        /// Get or set the description of this SPField
        /// </summary>
        public string Description { get { return field.Description; } set { this.field.Description = value; } }
        /// <summary>
        /// Get the wrapper class for TaxonomyField, or null if the field is not a taxonomy field
        /// </summary>
        /// <returns></returns>
        public IxcCPTaxonomyField GetTaxonomyField()
        {
            // Stays null unless the field is a TaxonomyField, so callers must check before use.
            IxcCPTaxonomyField txField = null;
            TaxonomyField newField = field as TaxonomyField;
            if (newField != null)
            {
                txField = new CPTaxonomyField(newField);
            }
            return txField;
        }
        /// <summary>
        /// Update the changes which are made on SPField
        /// </summary>
        public void Update()
        {
            // Commits the pending Title, Description, AllowDeletion, Sealed or SchemaXml changes
            // made through the setters.
            this.field.Update();
        }
    }
}
