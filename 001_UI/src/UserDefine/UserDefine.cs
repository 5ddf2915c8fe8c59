namespace SAGTUserDefineDLL.UserDefine
{
    // IADInfoDAL and XmlDAL.Utils import this namespace but use nothing from it.
}
