/*
 * Holds one goal's figures for a variation, all as strings, so any number formatting has to happen
 * before the values are set here.
 */
namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Optimizely
{
    public class OptimizelyVariationResultModel
    {
        public string Goal { get; set; }

        public string Conversions { get; set; }

        public string Visitors { get; set; }

        public string ConversionRate { get; set; }

        public string Improvement { get; set; }
        
        public string TotalRevenue { get; set; }

        public string RevenuePerVisitor { get; set; }
    }
}
