/*
 * One stage of course publishing, run against the publisher, exposing its stage, progress and step
 * text.
 */
using System;
using VeldaRel.Business.Cmd;
using VeldaRel.Log;
using VeldaRel.Business.Model;

namespace VeldaRel.Business.CoursePublish
{
    public interface ICoursePublisherState
    {
        void Do(CoursePublisher publisher);
        UploadPartType Status { get; }
        double Progress { get; }
        string Step { get; }
    }
}
