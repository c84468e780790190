/*
 * Shared reader for copy-like blocks. It reads exactly two arguments, target first and source
 * second, and its internal setters let subclasses such as CopyBlock replace Target after reading.
 */
#region

using System.IO;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;

#endregion

namespace TordeRia.Nfield.InterviewEngine.QuickCode.Implementation
{
    internal abstract class CopyBlockBase : BlockBase, ICopyBlockBase
    {
        public IArgument Target { get; internal set; }
        public IArgument Source { get; internal set; }

        protected override void ReadBlockContents(Stream reader, IBlockFactory blockFactory,
            IArgumentFactory argumentFactory,
            IVariableFactory variableFactory)
        {
            Ensure.ArgumentNotNull(reader, "reader");

            Target = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
            Source = argumentFactory.CreateArgumentFromReader(this, reader, blockFactory);
        }
    }
}
