namespace ELRITOR.Model.CidParse.Nodes
{
    /// <summary>
    /// Логическое устройство (LDevice); имя узла - inst устройства
    /// </summary>
    public class NodeLD : NodeBase
    {
        public NodeLD(string name) : base(name)
        {
        }
    }
}
