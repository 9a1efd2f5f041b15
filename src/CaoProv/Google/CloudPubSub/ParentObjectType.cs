namespace CaoProv.Google.CloudPubSub
{
    /// <summary>
    /// OnMessageに表示する対象の親オブジェクト
    /// </summary>
    public enum ParentObjectType
    {
        //0
        Controller,
        //1
        Task,
        //2
        Robot,
        //3
        Extension,
        //4
        File,
    }
}
