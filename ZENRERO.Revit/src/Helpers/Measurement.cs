/*
 * Data record for one element's X, Y and Z measurement, with its name, type and index.
 */
namespace ZENRERO.Revit.Helpers
{
    class Measurement
    {
        internal double meas_valX = 0;
        internal double meas_valY = 0;
        internal double meas_valZ = 0;
        internal string elem_name = "";
        internal string type = "none";
        internal int elem_index = -1;
        /// <summary>
        /// Assigns all six fields, so the initial values 0, "", "none" and -1 are always replaced.
        /// </summary>
        internal Measurement(double meas_valX, double meas_valY, double meas_valZ, string elem_name, string type, int elem_index) 
        {
            this.meas_valX = meas_valX;
            this.meas_valY = meas_valY;
            this.meas_valZ = meas_valZ;
            this.elem_name = elem_name;
            this.type = type;
            this.elem_index = elem_index;
        }
    }
}
