/*
 * Carries a screen orientation and an Immediate flag. Neither value is checked, and both getters
 * call EnsureInitialized first.
 */
using TordeRia.Nfield.InterviewEngine;

namespace Nfield.Capi.Client.Core.CmdletParameters
{
    internal sealed class SetScreenOrientationParameters : CmdletParametersBase
    {
        #region Fields

        private bool _immediate;

        private InterviewOrientation _orientation;

        #endregion

        #region Properties

        public InterviewOrientation Orientation
        {
            get
            {
                EnsureInitialized();
                return _orientation;
            }
            set
            {
                _orientation = value;
            }
        }

        public bool Immediate
        {
            get
            {
                EnsureInitialized();
                return _immediate;
            }
            set
            {
                _immediate = value;
            }
        }

        #endregion

        /// <summary>
        /// With Immediate on, this gives "Orientation: " followed by the orientation value and then
        /// ", set immediately: True".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Orientation: {0}, set immediately: {1}", Orientation, Immediate);
        }
    }
}
