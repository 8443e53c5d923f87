/*
 * Passed to the instruction screen: the stage's pages, where paging starts, the flow position, and
 * callbacks for proceeding (with a timestamp and a skip flag) and for index changes.
 */
using System;
using Ralvolix.Core.Models;

namespace Ralvolix.Core.ViewModels.Instructions
{
    public class InstructionParameter
    {
        public StageConfig StageConfig { get; set; }

        public bool LastItem { get; set; }

        public int StartingIndex { get; set; }
        
        public int FlowIndex { get; set; }
        
        public bool PrecedesDetail { get; set; }

        public Action<DateTime?, bool> ProceedAction { get; set; }

        public Action<int> IndexChangedAction { get; set; }
    }
}
