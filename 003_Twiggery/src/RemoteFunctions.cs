namespace Twiggery
{
    /// <summary>
    /// 得到服务端的函数名称列表
    /// </summary>
    public delegate void RemoteFunctionRegistedHandler(object sender, RemoteFunctionRegistedArgs args);
}
