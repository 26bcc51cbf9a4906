/*
 * Wraps an Instruction for event handlers, optionally with the object it came from; Source stays
 * null when the one-argument constructor is used.
 */
using System;

namespace GaldaVio
{
    public sealed class InstructionEventArgs : EventArgs
    {
        public Instruction Instruction { get; private set; }
        public object Source { get; private set; }
        public InstructionEventArgs(Instruction instruction)
        {
            Instruction = instruction;
        }

        public InstructionEventArgs(Instruction instruction, object source) : this(instruction)
        {
            Source = source;
        }
    }
}
