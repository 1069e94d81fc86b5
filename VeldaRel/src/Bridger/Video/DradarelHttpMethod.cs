namespace VeldaRel.Bridger.Video
{
    /// <summary>
    ///  Http请求方法
    /// </summary>
    public enum DradarelHttpMethod : int {
        //! No HTTP method specified.
        DradarelHttpMethodNone = 0,
        //! GET
        DradarelHttpMethodGet,
        //! PUT
        DradarelHttpMethodPut,
        //! POST
        DradarelHttpMethodPost,
        //! DELETE
        DradarelHttpMethodDelete,
        //! HEAD
        DradarelHttpMethodHead,
    };
}
