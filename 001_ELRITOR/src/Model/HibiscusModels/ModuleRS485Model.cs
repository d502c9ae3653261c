namespace ELRITOR.Model.HibiscusModels
{
    public class ModuleRS485Model
    {
    }


  
}
