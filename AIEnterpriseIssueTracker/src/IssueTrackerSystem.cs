/*
 * Holds one static UserInfo built from "IssueTracker:Automatically" with the display name
 * "Automatically"; every caller gets the same instance.
 */
using AI.Enterprise.IssueTracker.Entities;

namespace AI.Enterprise.IssueTracker
{
    public static class IssueTrackerSystem
    {
        public static UserInfo UserAutomatically = new UserInfo("IssueTracker:Automatically")
                                                   {
                                                       DisplayName = "Automatically"
                                                   };
    }
}
