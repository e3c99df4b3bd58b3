/*
 * Declares one sealed pool type for each pooled board object class, nested here so each can be
 * named on its own.
 */
using Battle.CellsControllers;

namespace Pooling
{
    public class ProjectPools
    {
        public sealed class FoodPool : MiriZa.SDK.Pooling.Pool<Food> { }
        public sealed class PlayerPool : MiriZa.SDK.Pooling.Pool<PlayerController> { }
        public sealed class VirusPool : MiriZa.SDK.Pooling.Pool<VirusController> { }
        public sealed class MassPool : MiriZa.SDK.Pooling.Pool<MassController> { }
    }
}
