/*
 * Defines the CMS block type that holds experimental content. Three read-only fields record the
 * Optimizely experiment and the reference it belongs to, and one rich-text field holds what
 * editors write.
 */
using EPiServer.Core;
using EPiServer.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Blocks
{
    
    /// <summary>
    /// The GUID ties stored blocks to this type, so changing it would make the CMS see a separate
    /// content type.
    /// </summary>
    [ContentType(
        DisplayName = "Optimizely",
        GUID = "77b11774-6b40-4003-835d-41cbda6da930",
        Description = "Used to define experimental content")]
    [ImageUrl("~/Static/Optimizely/img/page-type-thumbnail.png")]
    public class OptimizelyBlock : BlockData
    {
        /// <summary>
        /// Gets or sets the experiment name.
        /// </summary>
        /// <value>The experiment name.</value>
        [Display(
            Name = "Experiment name",
            Description = "Optimizely experiment name",
            GroupName = "Information",
            Order = 10)]
        [Editable(false)]
        public virtual string ExperimentName { get; set; }

        /// <summary>
        /// Editable(false) hides this value from editing in the UI, so only code sets it; the same
        /// holds for the other two Information IDs.
        /// </summary>
        [Display(
            Name = "Experiment id",
            Description = "Experiment id",
            GroupName = "Information",
            Order = 20)]
        [Editable(false)]
        public virtual string ExperimentId { get; set; }

        [Display(
            Name = "Reference id",
            Description = "Reference id",
            GroupName = "Information",
            Order = 30)]
        [Editable(false)]
        public virtual string ReferenceId { get; set; }

        [Display(
            Name = "Content",
            Description = "Content editor",
            GroupName = "Information",
            Order = 40)]
        public virtual XhtmlString Content { get; set; }

    }
    
}
