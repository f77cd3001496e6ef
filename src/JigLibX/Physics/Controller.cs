using JigLibX.Math;

namespace JigLibX.Physics
{
    /// <summary>
    /// Base class for controllers. Inherit this when creating a controller.
    /// </summary>
    public abstract class Controller
    {
        /// <summary>
        /// Prevents adding the same controller to the physics system twice.
        /// </summary>
        private bool controllerEnabled = false;

        /// <summary>
        /// Function that updates the controller.
        /// </summary>
        /// <param name="dt">Time step</param>
        public abstract void UpdateController(float dt);

        /// <summary>
        /// Enables controller
        /// </summary>
        public void EnableController()
        {
            // With no current system, the flag stays false, so a later call can still register the
            // controller.
            if (PhysicsSystem.CurrentPhysicsSystem == null) { return; }
            if (this.controllerEnabled) { return; }

            this.controllerEnabled = true;
            PhysicsSystem.CurrentPhysicsSystem.AddController(this);
        }

        /// <summary>
        /// Disables controller
        /// </summary>
        public void DisableController()
        {
            // Disabling without a current system leaves the flag unchanged.
            if (PhysicsSystem.CurrentPhysicsSystem == null) { return; }
            if (!this.controllerEnabled) { return; }

            this.controllerEnabled = false;
            PhysicsSystem.CurrentPhysicsSystem.RemoveController(this);
        }

        /// <summary>
        /// Returns true if this controller is enabled
        /// </summary>
        public bool IsControllerEnabled
        {
            get { return this.controllerEnabled; }
        }
    }
}
