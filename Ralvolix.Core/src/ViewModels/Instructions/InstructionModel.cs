/*
 * Holds one instruction page: a step key, a content key and an image source.
 */
namespace Ralvolix.Core.ViewModels.Instructions
{
    public class InstructionModel
    {
        public string StepKey { get; set; }
        public string ContentKey { get; set; }
        public string ImageSource { get; set; }
    }
}
