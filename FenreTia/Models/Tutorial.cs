/*
 * Plain data for one tutorial step: header text, description and image source.
 */
namespace FenreTia.Models
{
    public class Tutorial
    {
        public string HeaderLabel { get; set; }

        public string DescriptionLabel { get; set; }

        public string TutorialImageSource { get; set; }
    }
}
