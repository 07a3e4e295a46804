/*
 * Turns a count of matching items out of a total into pass or fail for a requirement: none,
 * exactly one, at least one, or all; unknown requirements fail.
 */
namespace EldeVia.CAT
{
	public class EvaluationUtilities
	{
		public static bool Evaluate( EvaluationRequirement requirement, int match, int total )
        {
            switch ( requirement )
            {
                case EvaluationRequirement.None: return match == 0 ? true : false;
                case EvaluationRequirement.One: return match == 1 ? true : false;
                case EvaluationRequirement.Any: return match > 0 ? true : false;
                case EvaluationRequirement.All: return match == total ? true : false;
            }

            return false;
        }

	}
}
