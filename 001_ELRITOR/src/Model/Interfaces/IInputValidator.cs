namespace ELRITOR.Model.Interfaces
{
    /// <summary>
    /// Extra check of the text typed into a setpoint box (UstBoxControl.Validator).
    /// </summary>
    public interface IInputValidator
    {
        bool Validate(string input);
    }
}
