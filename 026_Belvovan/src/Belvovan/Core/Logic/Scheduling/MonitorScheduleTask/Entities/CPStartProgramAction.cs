using System;

namespace Belvovan.Core.Logic.Scheduling.MonitorScheduleTask.Entities
{
    [Serializable]
    public class CPStartProgramAction : CPAction
    {
        private string programPath;
        
        /// <summary>
        /// This method create an instance of CPStartProgramAction
        /// </summary>
        public CPStartProgramAction()
        {
        }

        /// <summary>
        /// This method create an instance of CPStartProgramAction with the program to run
        /// </summary>
        /// <param name="program"></param>
        public CPStartProgramAction(string program)
        {
            // Goes through the setter, so a blank program throws here as well.
            ProgramToRun = program;
        }

        /// <summary>
        /// This method create an instance of CPStartProgramAction with the program to run and its arguments
        /// </summary>
        /// <param name="program"></param>
        /// <param name="arguments"></param>
        public CPStartProgramAction(string program, string arguments)
            :this(program)
        {
            Arguments = arguments;
        }

        /// <summary>
        /// This property is used to get and set the program that will run in this
        /// action. This property cannot be null or empty.
        /// </summary>
        /// <exception cref="ArgumentNullException">Is thrown when the value of
        /// ProgramToRun is null or empty</exception>
        public string ProgramToRun
        {
            get { return this.programPath; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    throw new ArgumentNullException(Constants.ProgramPathInActionNotSpecified);
                }
                // Stored trimmed, so surrounding whitespace never reaches the exec action path.
                this.programPath = value.Trim();
            }
        }

        /// <summary>
        /// This property is used to get and set the command line arguments
        /// for the program in this action.
        /// </summary>
        public string Arguments
        {
            get;
            set;
        }

        public override CPActionType Type
        {
            get 
            {
                // Fixed per class; the adapter maps every action type to an exec action.
                return CPActionType.StartProgram;
            }
        }
    }
}
