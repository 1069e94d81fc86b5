namespace VeldaRel.Business.Cmd
{
    public enum CmdType
    {
        /// <summary>
        /// Every member has an explicit value, running from 1 to 144 with no gaps or repeats, so a
        /// new command takes 145. Renumbering changes what an existing number means wherever it is
        /// compared.
        /// </summary>
        CheckVersion                                = 1,
        GoLogin                                     = 2,                //登录动作
        Logout                                      = 3,
        RootUrlList                                 = 4,

        /// <summary>
        /// 修改课程-》添加课程-》修改问题
        /// </summary>
        SubjectList                                 = 5,

        GetCommonList                               = 6,
        TeacherSubjectList                          = 7,
        GetAuthCode                                 = 8,
        GetBackPassword                             = 9,

        /// <summary>
        /// 上传课程 - 加载班级列表
        /// 添加课程
        /// 推送课程
        /// 查看班级
        /// 我的班级 -》 搜索解除关联
        /// 新建解除关联练习 -》选择班级
        /// </summary>
        ClassListOfMyClassInTeacher                 = 10,

        /// <summary>
        /// 查看班级
        /// </summary>
        ClassDetailsOfMyClassInTeacher              = 11,

        /// <summary>
        /// 查看班级 -》 课程编辑页（mooc课程）
        /// </summary>
        CourseDetailOfMyClassInTeacher              = 12,

        /// <summary>
        /// 班级详细列表 -》 课程统计/讨论按钮 -》 加载同学列表
        /// </summary>
        ClassMembersOfMyClassInTeacher              = 13,

        /// <summary>
        /// 查看问题(麦库）
        /// </summary>
        GetQuestionInfo                             = 14,

        /// <summary>
        /// Sits at 15 directly after GetQuestionInfo (14).
        /// </summary>
        GetCloudQuestionInfo                        = 15,

        /// <summary>
        /// 麦课库—》发布课程
        /// </summary>
        GetCoursePublishClassList                   = 16,

        /// <summary>
        /// 麦课库—》发布课程
        /// 麦题库—》发布问题
        /// /// 本地课程类型
        /// </summary>
        GetLocalCoursePublishCountList              = 17,

        /// <summary>
        /// 展开习题册 -》 编辑练习
        /// 展开习题册 -》 查看练习
        /// </summary>
        CourseDetailsOfMyCourseInTeacher            = 18,

        /// <summary>
        /// 展开习题册 - 》编辑练习
        /// </summary>
        TestListOfMyCourseInTeacher                 = 19,

        /// <summary>
        /// 习题编辑
        /// </summary>
        TestDetailsOfMyCourseInTeacher              = 20,

        /// <summary>
        /// 查看班级 -》 练习
        /// 老师-》 麦课学习 -》点习题册右侧菜单 -》 查看练习
        /// </summary>
        TestDetailsOfMyClassInTeacher               = 21,


        /// <summary>
        /// Student-side commands occupy 22 to 28. The teacher-side class and course commands sit at
        /// 10 to 21.
        /// </summary>
        ClassListOfMyClassInStudent                 = 22,
        ClassDetailsOfMyClassInStudent              = 23,
        CourseListOfMyClassInStudent                = 24,
        CourseDetailsOfMyClassInStudent             = 25,
        AnswerDetailsOfMyClassInStudent             = 26,
        WrongAnswerListInStudent                    = 27,
        WrongAnswerDetailsInStudent                 = 28,



        /// <summary>
        /// 我的班级-》新建班级
        /// 搜索班级-》新建班级
        /// </summary>
        SchoolClassListInTeacher                    = 29,


        /// <summary>
        /// 获取课程个数-》我的练习
        /// </summary>
        StudentGetAnswerListCount                   = 30,



        /// <summary>
        /// 发课程(加载班级列表,加载同年级这个老师创建的课程)
        /// </summary>
        LoginProcess                                = 31,

        GetUserGuide                                = 32,

        /// <summary>
        /// 发课程(详细信息)
        ///  - 编辑课程(详细信息)
        ///  - 预览课程(详细信息)
        /// </summary>
        GetCourseInfo                               = 33,

        /// <summary>
        /// 发课程
        /// </summary>
        UpdateFileInfo                              = 34,


        /// <summary>
        /// 发课程
        /// 编辑课程
        /// 关联课程
        /// </summary>
        AddOrUpdateCourse                           = 35,


        /// <summary>
        /// 发课程
        /// </summary>
        AddQuestion                                 = 36,


        /// <summary>
        /// 发课程
        /// </summary>
        AddCloudCourseToClassList                   = 37,

        /// <summary>
        /// 发课程
        /// </summary>
        AddSchoolCourseToClassList                  = 38,

        /// <summary>
        /// Upload commands 39 to 41 come directly before DeleteCourse at 42.
        /// </summary>
        UploadCourse                                = 39,
        UploadExtInfo                               = 40,
        UploadQuestions                             = 41,
        DeleteCourse                                = 42,

        /// <summary>
        /// 编辑课程
        /// </summary>
        AddWatchLog                                 = 43,


        /// <summary>
        /// 观看课程
        /// </summary>
        GetCoursePlayInfo                           = 44,


        /// <summary>
        /// 观看课程
        /// </summary>
        PutInSutdentQuestion                        = 45,



        /// <summary>
        /// Account and activation commands occupy 46 to 50.
        /// </summary>
        CheckAccountActivation                      = 46,
        CheckEmailUsed                              = 47,
        ActiveAccount                               = 48,
        ModifyPassword                              = 49,
        ModifyNickName                              = 50,



        /// <summary>
        /// 发布作业
        /// </summary>
        AddNotice                                   = 51,


        /// <summary>
        /// 发布消息-》查看更多
        ///  麦消息
        /// </summary>
        LoadNoticeList                              = 52,

        /// <summary>
        /// 删除消息
        /// </summary>
        DeleteNotice                                = 53,
        /// <summary>
        /// Together with AddNotice and DeleteNotice above, notice and comment commands span 51 to
        /// 56.
        /// </summary>
        AddComment                                  = 54,
        GetStudentClassNoticeList                   = 55,
        GetStudentSubjectNoticeList                 = 56,



        /// <summary>
        /// 教学计划-》我的课程
        /// 教学计划-》麦课资源
        /// 教学计划-》选择问题 -》 麦课库
        /// </summary>
        GetResourcePoolCourseList                   = 57,

        GetResourceCourseDetail                     = 58,


        /// <summary>
        /// 教学计划-》我的题库
        /// 教学计划-》麦题资源
        /// </summary>
        GetResourceQuestionList                     = 59,


        /// <summary>
        /// 上传麦课
        /// </summary>
        AddCloudCourseContent                       = 60,

        /// <summary>
        /// 上传麦课
        /// </summary>
        AddCloudCourseInfo                          = 61,

        /// <summary>
        /// 上传麦课
        /// </summary>
        AddCloudCourseExtendInfo                    = 62,

        /// <summary>
        /// 上传麦题
        /// </summary>
        AddCloudQuestion                            = 63,


        /// <summary>
        /// 删除麦课对应问题
        /// </summary>
        DeleteCloudQuestionList                     = 64,

        /// <summary>
        /// 麦课库
        /// </summary>
        LoadCloudCourseList                         = 65,


        /// <summary>
        /// 麦课库
        /// </summary>
        DeleteCloudCourse                           = 66,

        /// <summary>
        /// 麦课库
        /// </summary>
        GetCloudCourseDetail                        = 67,


        /// <summary>
        /// 麦题库
        /// </summary>
        GetCloudQuestionList                        = 68,




        /// <summary>
        /// Cloud commands continue here at 69 to 73, after the run from 60 to 68 above.
        /// </summary>
        GetCloudCoursePublishClassList              = 69,


        GetCloudQuestionUploadGuidList              = 70,

        GetCloudCourseInfo                          = 71,

        DelCloudCourseQuestionList                  = 72,



        GetCloudCourseDownloadInfo                  = 73,

        /// <summary>
        /// 教学计划-》点击播放列
        /// </summary>
        GetPlaySetList                              = 74,

        AddTrafficRecord                            = 75,

        /// <summary>
        /// 个人中心-》编辑班级
        /// 个人中心-》添加班级
        /// </summary>
        GetSchoolImageList                          = 76,

        /// <summary>
        /// 发布作业-》指定班级发布
        /// </summary>
        GetNoticeClassListByGuid                    = 77,

        GetPasswordByPhone                          = 78,



        RelevantCourse                              = 79,



        TeacherNotation                             = 80,



        UpdateLoginRole                             = 81,


        /// <summary>
        /// 注册账号 - > 邮箱注册
        /// 注册账号 - > 手机号码注册
        /// 设置 - 》 手机号码验证
        /// 
        /// </summary>
        IsAuthen                                    = 82,


        /// <summary>
        /// 设置 - 》 手机号码验证
        /// </summary>
        GetRegistAuthCode                           = 83,


        /// <summary>
        /// Registration commands are consecutive: IsAuthen 82, GetRegistAuthCode 83, AddRegister
        /// 84.
        /// </summary>
        AddRegister                                 = 84,


        GetSchoolStageGradeSubjectList              = 85,

        /// <summary>
        /// 发课程 - 》 选择章节
        /// </summary>
        GetStageGradeSubjectList                    = 86,


        UploadPlanDesign                            = 87,
        AttatchmentFile                             = 88,


        UploadActivityFile                          = 89,


        /// <summary>
        /// 作业浏览 - 》 以前的作业
        /// </summary>
        LoadActivityList                            = 90,


        GetActivityDownload                         = 91,


        GetQuestionDownloadByGuid                   = 92,


        GetPlanDesignDownloadInfo                   = 93,

        IsActivePhoneOrEmail                        = 94,

        UpdateValidation                            = 95,


        /// <summary>
        /// 主页 - 》加载系统通知
        /// </summary>
        SystemNotice                                = 96,

        LoadCloudQuestion                           = 97,

        AddCourseWatchRecord                        = 98,


        /// <summary>
        /// 在线测试 - 题库 - 收集问题
        /// </summary>
        AddWrongTitle                               = 99,

        NetEaseCreate                               = 100,
        NetEaseCreateInPerson                       = 101,
        NetEase                                     = 102,
        NetEaseCheck                                = 103,


        /// <summary>
        /// 我的班级 -》 NE信息
        /// </summary>
        NetEaseUpdate                               = 104,

        /// <summary>
        /// 加载机构账户
        /// </summary>
        AgencyAccount                               = 105,
        AgencyCodeName                              = 106,

        /// <summary>
        /// 动态课程列表 -》 获取服务器时间
        /// Ne资源上传要更新时间
        /// 设置动态课程列表中结束时间
        /// 发布课程要获取服务器时间
        /// </summary>
        SystemTime                                  = 107,

        /// <summary>
        /// 班级ID获得对应的年级ID
        /// </summary>
        GetGradeByClassId                           = 108,


        /// <summary>
        /// 添加课程 -》 选择问题滤镜
        /// </summary>
        GetFilterByStudentQuestion                  = 109,

        /// <summary>
        /// Together with GetFilterByStudentQuestion, the filter commands run from 109 to 113.
        /// </summary>
        GetFilterByTeacherMyClass                   = 110,
        GetFilterByTeacherMyCourse                  = 111,
        GetFilterByTeacherMySchoolCourse            = 112,
        GetClassFilterByTeacherAndCourse            = 113,

        /// <summary>
        /// 加入班级  
        /// </summary>
        AddClassTeaStu                              = 114,
        GetSchoolStageGradeByTeacherId              = 115,
        GetStageAndGradeBySchool                    = 116,
        AddAuthenticationByClient                   = 117,

        /// <summary>
        /// 创建班级
        /// </summary>
        AddClassGrade                               = 118,

        AddClassTeaStuAuditStatus                   = 119,

        GetCommonTypeList                           = 120,

        UploadAuthFile                              = 121,

        /// <summary>
        /// 班级图片上传
        /// </summary>
        UploadClassImageFile                        = 122,

        GetTeacherSubjectByClassOrTeacher           = 123,

        /// <summary>
        /// Course comment commands occupy 124 to 128.
        /// </summary>
        GetCourseCommented                          = 124,
        GetCourseCommentTemplate                    = 125,
        AddCourseCommentDetial                      = 126,

        GetCourseCommentComposite                   = 127,
        LoadCourseCommentDetial                     = 128,

        CheckImportVideoPermission                  = 129,  //【视频导入】校验老师网校等级

        /// <summary>
        /// 是否提示修改年级
        /// </summary>
        IsNeedSetGrade                              = 130,

        GetGradeList                                = 131,

        UpdateGradeListForPermission                = 132,

        GetGradeInClassStduent                      = 133,

        LoadWrongAnswerListInStudent                = 134,
        SystemNoticeLoadList                        = 135,
        AddCourseCommemt                            = 136,
        GetUserGuideList                            = 137,
        LoadResourceQuestionList                    = 138,
        LoadResourceCourseList                      = 139,
        LoadRelevantCloudCourseList                 = 140,
        GetNoAnswerOrWrongDetail                    = 141,
        CourseInfo                                  = 142,
        CloudCourseDetail                           = 143,

        /// <summary>
        /// 144 is the highest value in use.
        /// </summary>
        AddStudentWatchVedioLog                     = 144
    }
}
