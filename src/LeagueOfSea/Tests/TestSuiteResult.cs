/*
 * Records the outcome of test runs and provides the assertions that tests use. Each TestAssert
 * check throws AssertionException, with the expected and actual values in the message, when its
 * condition fails. TestCaseResult holds one test's outcome, and TestSuiteResult collects them into
 * counts and a pass rate computed on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LeagueOfSea.Tests
{
    /// <summary>
    /// Represents the completion status of an automated test execution.
    /// </summary>
    public enum TestStatus
    {
        Pass,
        Fail,
        Blocked,
        NotExecuted,
        InProgress
    }

    /// <summary>
    /// Represents a single test case execution outcome, capturing expected vs actual results.
    /// </summary>
    [Serializable]
    public class TestCaseResult
    {
        public string TestId;           
        public string TestName;         
        public TestTier Tier;           
        public string FeatureTag;       
        public TestStatus Status;       
        public string Message;          
        public string ExpectedOutput;   
        public string ActualOutput;     
        public float DurationMs;        

        public override string ToString()
        {
            // Builds a one-line summary with the status in upper case, for example "[PASS] [tier]
            // id: name (Expected: 'x', Actual: 'y') -> message".
            return $"[{Status.ToString().ToUpper()}] [{Tier}] {TestId}: {TestName} (Expected: '{ExpectedOutput}', Actual: '{ActualOutput}') -> {Message}";
        }
    }

    /// <summary>
    /// Represents a collective result of the entire test suite execution with statistics.
    /// </summary>
    [Serializable]
    public class TestSuiteResult
    {
        public string SuiteName = "League of Sea - Player-to-Player Trading Test Suite";
        /// <summary>
        /// Set to the UTC time when the object is constructed, not when results are added.
        /// </summary>
        public DateTime RunTimestamp = DateTime.UtcNow;
        public List<TestCaseResult> Results = new List<TestCaseResult>();

        public int TotalCount => Results.Count;
        public int PassedCount => Results.Count(r => r.Status == TestStatus.Pass);
        public int FailedCount => Results.Count(r => r.Status == TestStatus.Fail);
        public int BlockedCount => Results.Count(r => r.Status == TestStatus.Blocked);
        /// <summary>
        /// A percentage from 0 to 100; an empty suite reports 0 instead of dividing by zero. For
        /// example, 3 passes out of 4 results gives 75. Blocked, NotExecuted and InProgress results
        /// count toward the total but not as passes.
        /// </summary>
        public float PassRate => TotalCount > 0 ? ((float)PassedCount / TotalCount) * 100f : 0f;
    }

    /// <summary>
    /// Detailed assertion exception to track failure causes with expected and actual values.
    /// </summary>
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message) { }
    }

    /// <summary>
    /// Assertion utility library used in tests.
    /// </summary>
    public static class TestAssert
    {
        /// <summary>
        /// EqualityComparer&lt;T&gt;.Default compares value types without boxing and handles null
        /// on either side; both values are formatted into the failure message.
        /// </summary>
        public static void AreEqual<T>(T expected, T actual, string message = "")
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
                throw new AssertionException($"Expected: <{expected}>, Actual: <{actual}>. {message}");
        }

        public static void AreNotEqual<T>(T notExpected, T actual, string message = "")
        {
            if (EqualityComparer<T>.Default.Equals(notExpected, actual))
                throw new AssertionException($"Did not expect: <{notExpected}>, but was: <{actual}>. {message}");
        }

        public static void IsTrue(bool condition, string message = "")
        {
            if (!condition)
                throw new AssertionException($"Expected TRUE, but was FALSE. {message}");
        }

        public static void IsFalse(bool condition, string message = "")
        {
            if (condition)
                throw new AssertionException($"Expected FALSE, but was TRUE. {message}");
        }

        public static void IsNotNull(object obj, string message = "")
        {
            if (obj == null)
                throw new AssertionException($"Expected non-null object. {message}");
        }

        public static void IsNull(object obj, string message = "")
        {
            if (obj != null)
                throw new AssertionException($"Expected null object, but was <{obj}>. {message}");
        }

        /// <summary>
        /// Both bounds are inclusive, so a value equal to min or max passes. A NaN value also
        /// passes, because both comparisons are false for NaN.
        /// </summary>
        public static void InRange(float actual, float min, float max, string message = "")
        {
            if (actual < min || actual > max)
                throw new AssertionException($"Value <{actual}> outside range [{min}, {max}]. {message}");
        }
    }
}
