/*
 * Fills the news screen for a span of years from the world's articles. Only articles after
 * minYear, up to and including maxYear, count. A story event among them fills the header, body,
 * condition, result and image, and plays its sound when one is named.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArticleViewer : MonoBehaviour
{
    public World world;
    public UILabel yearRangeLabel;
    public UILabel storyHeader;
    public UILabel storyBody;
    public UILabel storyCondition;
    public UILabel storyResult;
    public UI2DSprite storyImage;

    public GameObject exitHint;

    public void SetPeriod(int minYear, int maxYear)
    {
        yearRangeLabel.text = "News from " + minYear + "-" + maxYear;

        List<Article> inorder = new List<Article>();

        foreach (var article in world.articles) {
            // For SetPeriod(1900, 1910) this keeps years 1901 through 1910.
            if (article.year <= minYear || article.year > maxYear)
            {
                continue;
            }
            else
            {
                // Each story event in range overwrites the labels, so the last one in list order
                // is the one shown.
                if (article.isStoryEvent)
                {
                    storyBody.text = '"' + article.body + '"' + "\n...";
                    storyCondition.text = article.condition;
                    storyResult.text = article.result;

                    storyHeader.text = article.header;
                    // The extensions are stripped because Resources.Load takes paths without them.
                    storyImage.sprite2D = Resources.Load<Sprite>("articles/" + article.image.Replace(".jpg", string.Empty).Replace(".png", string.Empty));
                    if (article.sound != string.Empty)
                    {
                        GetComponent<AudioSource>().clip = Resources.Load<AudioClip>("articles/SoundFX/" + article.sound.Replace(".mp3", string.Empty));
                        GetComponent<AudioSource>().Play();
                    }
                }
                else
                {
                    inorder.Add(article);
                }
            }
        }

        exitHint.SetActive(maxYear == 2000);
    }
}
