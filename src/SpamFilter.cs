/*
 * Judges mail as spam from a block list, an allow list and a word-count model, and learns from
 * training. The constructor loads all four text files from one folder. Train and AddSender update
 * the in-memory tables and then rewrite the matching files at once, so what was learned survives a
 * restart. IsSpam only reads memory. Sender addresses are trimmed and lowercased on every path, so
 * lookups and stored entries match regardless of case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace OutlookExpressAddin
{
	// Sender lists and a naive Bayes classifier; index 0 of the word tables is clean mail, 1 spam.
	public class SpamFilter
	{
		/// <summary>
		/// Each word file holds the class's message count on its first line, then one "word count"
		/// line per word. Train writes this layout and the constructor reads it back.
		/// </summary>
		private static readonly string[] strWordFiles = { "clean.txt", "spam.txt" };
		private string strFolder;
		private List<string> allowList;
		private List<string> blockList;
		private Dictionary<string, int>[] wordCounts = { new Dictionary<string, int>(), new Dictionary<string, int>() };
		private int[] nMessages = new int[2];
		private int[] nWords = new int[2];

		public SpamFilter(string strFolder)
		{
			this.strFolder = strFolder;
			allowList = ReadLines("allow.txt");
			blockList = ReadLines("block.txt");
			for(int nClass = 0;nClass < 2;nClass++)
			{
				List<string> lines = ReadLines(strWordFiles[nClass]);
				for(int index = 0;index < lines.Count;index++)
				{
					string[] strParts = lines[index].Split(' ');
					if(index == 0)
					{
						nMessages[nClass] = int.Parse(strParts[0]);
					}
					else
					{
						wordCounts[nClass][strParts[0]] = int.Parse(strParts[1]);
						// nWords is the total number of word occurrences in the class, the base of
						// the smoothing denominator in IsSpam.
						nWords[nClass] += int.Parse(strParts[1]);
					}
				}
			}
		}

		public bool IsSpam(string strFrom, string strSubject, string strBody)
		{
			string strAddress = strFrom.Trim().ToLowerInvariant();
			bool bSpam = false;

			// A blocked address wins over everything else. An allowed sender, or a model with no
			// trained message in one of the classes, leaves the mail clean.
			if(blockList.Contains(strAddress))
			{
				bSpam = true;
			}
			else if(!allowList.Contains(strAddress) && nMessages[0] > 0 && nMessages[1] > 0)
			{
				List<string> words = GetWords(strSubject, strBody);
				// The union of both classes' words is the vocabulary size V used in add-one
				// smoothing.
				HashSet<string> vocabulary = new HashSet<string>(wordCounts[0].Keys);
				vocabulary.UnionWith(wordCounts[1].Keys);
				double[] dScores = new double[2];
				for(int nClass = 0;nClass < 2;nClass++)
				{
					// Prior: the log of the class's share of trained messages, e.g. 1 spam out of
					// 3 messages gives log(1/3).
					dScores[nClass] = Math.Log((double)nMessages[nClass] / (nMessages[0] + nMessages[1]));
					foreach(string strWord in words)
					{
						int nCount = 0;
						wordCounts[nClass].TryGetValue(strWord, out nCount);
						// Add-one smoothing gives an unseen word (0+1)/(nWords+V) instead of zero,
						// so the log stays finite. For example, a class with 10 words, V=15 and a
						// word seen twice adds log(3/25).
						dScores[nClass] += Math.Log((nCount + 1.0) / (nWords[nClass] + vocabulary.Count));
					}
				}
				// A tie counts as clean.
				bSpam = dScores[1] > dScores[0];
			}

			return bSpam;
		}

		public void Train(string strSubject, string strBody, bool bSpam)
		{
			int nClass = bSpam ? 1 : 0;
			List<string> lines = new List<string>();

			nMessages[nClass]++;
			foreach(string strWord in GetWords(strSubject, strBody))
			{
				int nCount = 0;
				wordCounts[nClass].TryGetValue(strWord, out nCount);
				wordCounts[nClass][strWord] = nCount + 1;
				nWords[nClass]++;
			}
			// The whole table of this class is rewritten, not just the new words; the other
			// class's file is left untouched.
			lines.Add(nMessages[nClass].ToString());
			foreach(KeyValuePair<string, int> word in wordCounts[nClass])
			{
				lines.Add(string.Format("{0} {1}", word.Key, word.Value));
			}
			WriteLines(strWordFiles[nClass], lines);
		}

		public void AddSender(string strFrom, bool bBlock)
		{
			string strAddress = strFrom.Trim().ToLowerInvariant();
			// Putting an address on one list first removes it from the other. An address already
			// present is not added twice, and both files are rewritten on every call.
			List<string> list = bBlock ? blockList : allowList;

			(bBlock ? allowList : blockList).Remove(strAddress);
			if(!list.Contains(strAddress))
			{
				list.Add(strAddress);
			}
			WriteLines("allow.txt", allowList);
			WriteLines("block.txt", blockList);
		}

		private static List<string> GetWords(string strSubject, string strBody)
		{
			List<string> words = new List<string>();

			// Subject and body are joined with a space so their edge words stay apart, then
			// lowercased and cut into runs of word characters. Repeats are kept, so a repeated
			// word weighs more.
			foreach(Match match in Regex.Matches(string.Format("{0} {1}", strSubject, strBody).ToLowerInvariant(), @"\w+"))
			{
				words.Add(match.Value);
			}

			return words;
		}

		private List<string> ReadLines(string strFile)
		{
			string strPath = Path.Combine(strFolder, strFile);

			// A missing file gives an empty list, so a new folder starts with empty lists and zero
			// counts.
			return File.Exists(strPath) ? new List<string>(File.ReadAllLines(strPath)) : new List<string>();
		}

		private void WriteLines(string strFile, List<string> lines)
		{
			// The folder is created on first write, since it may not have existed when the
			// constructor read from it.
			Directory.CreateDirectory(strFolder);
			File.WriteAllLines(Path.Combine(strFolder, strFile), lines);
		}
	}
}
