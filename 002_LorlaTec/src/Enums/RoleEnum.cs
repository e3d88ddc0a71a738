namespace LorlaTec.Enums
{
    /// <summary>
    /// 系统用户权限类型
    /// </summary>
    public enum RoleEnum
    {

        /// <summary>
        /// 基础用户
        /// </summary>
      User,
        /// <summary>
        /// 工厂用户
        /// </summary>
       Operator,
        /// <summary>
        /// 管理员
        /// </summary>
       Administrator
    }
}
