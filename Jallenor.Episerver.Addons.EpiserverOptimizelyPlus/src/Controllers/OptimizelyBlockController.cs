/*
 * Renders an OptimizelyBlock by passing the block itself as the model to its partial view, adding
 * no extra data.
 */
using EPiServer.Web.Mvc;
using Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Models.Blocks;
using System.Web.Mvc;

namespace Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Controllers
{
    public class OptimizelyBlockController : BlockController<OptimizelyBlock>
    {
        public override ActionResult Index(OptimizelyBlock currentBlock)
        {
            return PartialView(currentBlock);
        }
    }
}
