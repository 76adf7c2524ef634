/*
 * Pressure plate that ends its room immediately when pressed and does nothing when released.
 */
using GALVOTIA.Scene.Entities;

namespace GALVOTIA.Video.V013
{
    public class PressurePlateDefault : PressurePlate
    {
        protected override void OnButtonActivated()
        {
            room.Helper.EndRoom(Scene.Helpers.RoomControllerHelper.EndType.Immediately);
        }

        protected override void OnButtonDeactivated()
        {
           
        }
    }
}
