/*
 * Declares the queue page, which adds nothing to AppPageBase.
 */
using LansaLor.SWSCore;

namespace LansaLor.service_tickets
{
    public class queue : AppPageBase
    {
    }
}
