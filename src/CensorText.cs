/*
 * Screens text against a fixed word list and returns the first listed word found, or an empty
 * string when none is.
 */
namespace DesktopMeadow;

internal static class CensorText
{
	public static string ContainsBannedWord(string s)
	{
		// Lowercasing makes the check case-insensitive, and since the match is by substring, a
		// listed word also counts inside a longer word.
		s = s.ToLower();
		for (int i = 0; i < censoredWords.Length; i++)
		{
			if (s.Contains(censoredWords[i]))
			{
				return censoredWords[i];
			}
		}
		return string.Empty;
	}
	
	public static string[] censoredWords = new string[]{"anal", "ballsack", "bastard", "bitch", "biatch", "blowjob", "blow job", "bollock", "bollok", "boner", "buttplug", "clitoris", "cock", "cunt", "dick", "dyke", "fag", "feck", "fellate", "fellatio", "felching", "fudgepacker", "fudge packer", "flange", "jizz", "nigger", "nigga", "penis", "piss", "pube", "pussy", "scrotum", "sex", "shit", "sh1t", "slut", "smegma", "spunk", "twat", "vagina", "wank", "whore"};

}
