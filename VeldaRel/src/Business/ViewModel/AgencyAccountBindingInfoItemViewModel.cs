namespace VeldaRel.Business.ViewModel
{
    /// <summary>
    /// 第三方账号绑定信息列表的一项
    /// </summary>
    public class AgencyAccountBindingInfoItemViewModel
    {
        /// <summary>
        /// Both values are null until assigned.
        /// </summary>
        public string AgencyCode { get; set; }

        public string AgencyAccount { get; set; }
    }
}
