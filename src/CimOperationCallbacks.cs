/*
 * Static callbacks for a CIM operation, and the private constructor keeps the class from being
 * created. Each callback logs a fixed string. WriteMessage and WriteProgress pass their arguments
 * on to output helpers, while WriteError and PromptUser always answer Yes.
 */
using Microsoft.Management.Infrastructure;
using Microsoft.Management.Infrastructure.Options;

internal class CimOperationCallbacks
{
    private CimOperationCallbacks()
    {
    }

    public static void WriteMessage(uint channel, string message)
    {
        dfpokf.dfpofk(jwewg.odepi(19926));
        dfpotu.dfpofk(jwewg.odepi(18951), (object)channel, message);
    }

    public static void WriteProgress(string activity, string currentOperation, string statusDescription, uint percentageCompleted, uint secondsRemaining)
    {
        dfpokf.dfpofk(jwewg.odepi(18987));
        // activity is not among the values passed, so only the other four reach the output.
        dfpotv.dfpofk(jwewg.odepi(19020), new object[]{currentOperation, statusDescription, percentageCompleted, secondsRemaining});
    }

    public static CimResponseType WriteError(CimInstance instance)
    {
        dfpokf.dfpofk(jwewg.odepi(19118));
        dfpokf.dfpofk(jwewg.odepi(19158));
        // Every error is answered Yes without reading the instance.
        return CimResponseType.Yes;
    }

    public static CimResponseType PromptUser(string message, CimPromptType promptType)
    {
        dfpokf.dfpofk(jwewg.odepi(19185));
        dfpogg.dfpofk(jwewg.odepi(19225), message);
        // The prompt type is ignored, and every prompt is answered Yes.
        return CimResponseType.Yes;
    }
}
