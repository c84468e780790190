/*
 * Declares a yes-or-no overshoot test over a Newtonsoft JToken quota tree.
 */
using Newtonsoft.Json.Linq;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    public interface IQuotaOvershootCalculator
    {
        bool HasOvershoot(JToken quotaTree);
    }
}
