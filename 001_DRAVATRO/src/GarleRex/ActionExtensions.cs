using System;

namespace GarleRex
{
    public static class ActionExtensions
    {
        #region Public Methods

        /// <summary>
        /// Invokes the action unless it is null, so an event field with no subscriber can be raised
        /// as is.
        /// </summary>
        public static void Call(Action i_Action)
        {
            if (i_Action != null)
            {
                i_Action();
            }
        }

        #endregion
    }
}
