/*
 * Serialized randomizer state: the recorded random numbers and the index of the next number to
 * replay, which together let Next repeat earlier values.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    [ProtoContract(AsReferenceDefault = true)]
    internal class RandomizerState : IState
    {
        public RandomizerState()
        {
            RandomNumbers = new List<int>();
        }

        [ProtoMember(1)]
        public IList<int> RandomNumbers { get; set; }

        /// <summary>
        /// May point past the end of RandomNumbers, in which case new numbers are drawn.
        /// </summary>
        [ProtoMember(2)]
        public int CurrentNumberIndex { get; set; }
    }
}
