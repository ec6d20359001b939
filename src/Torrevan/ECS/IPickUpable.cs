namespace Torrevan.ECS
{
    public interface IPickUpable
    {
        /// <summary>
        /// Sent by message to the displayer when a drag starts and when it ends.
        /// </summary>
        void OnDragStart();
        void OnDragFinish();
    }
}
