/*
 * Contract for components that clear their state in OnReset; CubeMovementAbility implements it.
 */
namespace GALVOTIA.Scene
{
    public interface IResettable
    {
        public void OnReset();
    }
}
