using System;
using System.Collections.Generic;
using System.Linq;
using ValneVio.Mathematics;

namespace ValneVio.WPF.GUI.Tasks
{
    /// <summary>
    /// This class allows to use multiple progress variables and to get
    /// a global progress value function of all contained ones.
    /// </summary>
    public class MultiPercProgressCalculator
    {
        /// <summary>
        /// Each entry is one part's progress in [0, 1], checked by Add.
        /// </summary>
        List<double> _lstAllProgressProv = new List<double>();

        /// <summary>
        /// Constructor. Init the local object.
        /// </summary>
        public MultiPercProgressCalculator()
        {
        }

        /// <summary>
        /// This method extends the internal progress objects store with
        /// one new one.
        /// </summary>
        /// <param name="progress">Value of inner progress</param>
        public void Add(double progress)
        {
            // Out-of-range values throw instead of being clamped, so the average also stays in [0,
            // 1].
            if (false == MathUtils.IsInRange(progress, 0.0d, 1.0d))
            {
                throw new ArgumentOutOfRangeException("Progress value should be " +
                                                "in range [0.0d, 1.0d]");
            }

            this._lstAllProgressProv.Add(progress);
        }

        /// <summary>
        /// Remove all items from the object. 
        /// </summary>
        public void Clear()
        {
            this._lstAllProgressProv.Clear();
        }

        /// <summary>
        /// Calculate the global progress value.
        /// </summary>
        /// <returns>Global progress</returns>
        public double GetFinalProgress()
        {
            // An empty set counts as no progress, avoiding a division by zero.
            if (0 == this._lstAllProgressProv.Count)
            {
                return 0;
            }

            double sumOfProgress = 0.0d;

            for (int i = 0; i < this._lstAllProgressProv.Count; i++)
            {
                sumOfProgress += this._lstAllProgressProv[i];
            }

            // Every part has the same weight, e.g. 1.0, 0.5 and 0.0 give 0.5.
            return sumOfProgress / this._lstAllProgressProv.Count;
        }
    }
}
