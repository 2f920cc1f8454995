/*
 * Declares an empty model class that has no members of its own.
 */
using EPiServer.Data.Dynamic;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Business;
using System.ComponentModel.DataAnnotations;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyIntegrationModel
    {
    }
}
