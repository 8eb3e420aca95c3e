/*
 * Empty class holding no state, with just a parameterless constructor.
 */
namespace ZENRERO.Revit.Exceptions.Licensing
{
    public class InitialVerification
    {
        public InitialVerification()
        {

        }
    }
}
