/*
 * Exercises the user library's contracts with xUnit facts: FileNode and FileVersionNode parsing
 * encoded keys, Common.GetPaymentInfo choosing price and billing schedule, and the
 * VelteZoDescriptor XML round trip. Each fact builds its own inputs, and the facts share no state.
 */
using System;
using user;
using Xunit;

namespace Enterprise.Tests
{
    public class UserContractTests
    {
        [Fact]
        public void FileNodeParsesOperationVersionAndUpdater()
        {
            var guid = Guid.NewGuid();
            // The key packs the name, operation, version and updater guid as
            // "name@op#version^guid". FileNode's copy constructor parses the wrapped node's key,
            // leaving Key as the bare name and EDTTag as the version text.
            var node = new FileNode(new FileNode { Key = "a@b.txt@u#5^" + guid, IsFolder = false });
            Assert.Equal("a@b.txt", node.Key);
            Assert.Equal('u', node.LastOp);
            Assert.Equal(5, node.Version);
            Assert.Equal("5", node.EDTTag);
            Assert.Equal(guid, node.LastUpdaterGuid);

            // A bad guid tail is dropped; a bare "@" means 'm'; folders keep their "@".
            var bare = new FileNode(new FileNode { Key = "x@^nope", IsFolder = false, Version = 7 });
            Assert.Equal("x", bare.Key);
            Assert.Equal('m', bare.LastOp);
            // The key has no "#" segment, so the version set on the wrapped node, here 7, is kept.
            Assert.Equal(7, bare.Version);
            Assert.Equal(Guid.Empty, bare.LastUpdaterGuid);
            Assert.Equal("dir@u#3", new FileNode(new FileNode { Key = "dir@u#3", IsFolder = true }).Key);

            // Versions above Int32.MaxValue wrap by UInt32.MaxValue; junk after "#" throws.
            Assert.Equal(-1, new FileNode(new FileNode { Key = "f@u#4294967294", IsFolder = false }).Version);
            Assert.Throws<FormatException>(() => new FileNode(new FileNode { Key = "f@u#x", IsFolder = false }));
        }

        [Fact]
        public void FileVersionNodeKeepsUpdaterTextAndParsesFolders()
        {
            // Unlike FileNode, FileVersionNode strips the suffix from folder keys too. It also
            // keeps the text after "^" as UpdateUid without requiring it to be a guid.
            var node = new FileVersionNode(new FileNode { Key = "dir@d#12^someone", IsFolder = true });
            Assert.Equal("dir", node.Key);
            Assert.Equal('d', node.LastOp);
            Assert.Equal(12, node.Version);
            Assert.Equal("someone", node.UpdateUid);
        }

        [Fact]
        public void PaymentInfoBranches()
        {
            // The positional arguments, as the cases below vary them, are edition, academic
            // pricing, seat count, trial, then a billing flag.
            var prem = Common.GetPaymentInfo(ProductEdition.prem, false, 3, false, true);
            Assert.Equal("YEAR", prem.RecurringPeriod);
            Assert.Equal(365, prem.StartInDays);
            Assert.Equal(prem.UnitPrice * 3, prem.RecurringAmount, 6);

            // A professional licence without a trial is a one-off charge, with no recurring
            // period, the full price upfront and a 3000-day start.
            var prof = Common.GetPaymentInfo(ProductEdition.prof, false, 3, false, false);
            Assert.Equal("NONE", prof.RecurringPeriod);
            Assert.Equal(3000, prof.StartInDays);
            Assert.Equal(prof.UnitPrice * 3, prof.UpfrontAmount, 6);

            // The trial flag turns the same professional purchase into yearly recurring billing
            // whose amount matches premium for three seats.
            var trial = Common.GetPaymentInfo(ProductEdition.prof, false, 3, true, false);
            Assert.Equal(365, trial.StartInDays);
            Assert.Equal(prem.RecurringAmount, trial.RecurringAmount, 6);
            Assert.Equal("YEAR", trial.RecurringPeriod);

            var teamYear = Common.GetPaymentInfo(ProductEdition.team, false, 2, false, true);
            Assert.Equal(107.89, teamYear.UnitPrice, 6);
            Assert.Equal("YEAR", teamYear.RecurringPeriod);
            // Monthly team billing for 2 seats gives a 19.98 recurring amount, a token 0.01
            // upfront and a 30-day start.
            var teamMonth = Common.GetPaymentInfo(ProductEdition.team, false, 2, false, false);
            Assert.Equal("MONT", teamMonth.RecurringPeriod);
            Assert.Equal(19.98, teamMonth.RecurringAmount, 6);
            Assert.Equal(0.01, teamMonth.UpfrontAmount, 6);
            Assert.Equal(30, teamMonth.StartInDays);

            // Tiers and the academic table differ; a discount scales and rounds each amount.
            Assert.NotEqual(Common.GetPaymentInfo(ProductEdition.prof, false, 3, false, false).UnitPrice,
                            Common.GetPaymentInfo(ProductEdition.prof, false, 200, false, false).UnitPrice);
            Assert.NotEqual(prof.UnitPrice, Common.GetPaymentInfo(ProductEdition.prof, true, 3, false, false).UnitPrice);
            // The seventh argument is a percentage off, so 20 gives Math.Round(price × 0.8, 2).
            var off = Common.GetPaymentInfo(ProductEdition.prof, false, 3, false, false, false, 20);
            Assert.Equal(Math.Round(prof.UnitPrice * 0.8, 2), off.UnitPrice, 6);
        }

        [Fact]
        public void DescriptorXmlRoundTrip()
        {
            var d = new VelteZoDescriptor
            {
                Name = "s3", Guid = Guid.NewGuid().ToString(), Endpoint = "http://127.0.0.1:4568",
                AccessKeyId = "S3RVER", SecretKey = "S3RVER", Bucket = "b", Folder = "f/", Quota = 5,
                StorageType = "AmazonS3",
            };
            // toXml writes a StorageDescriptor element and leaves out any IsDir field.
            string xml = d.toXml();
            Assert.Contains("<StorageDescriptor", xml);
            Assert.DoesNotContain("IsDir", xml);

            var back = new VelteZoDescriptor();
            back.fromXml(xml);
            Assert.Equal(d.Guid, back.Guid);
            Assert.Equal(d.Endpoint, back.Endpoint);
            Assert.Equal("b", back.Bucket);
            Assert.Equal("f/", back.Folder);
            Assert.Equal(5, back.Quota);
            Assert.Equal("AmazonS3", back.StorageType);
            // fromXml keeps its input string as RawXml, so the round trip yields identical text.
            Assert.Equal(xml, back.RawXml);

            // Malformed input is swallowed and leaves the fields as they were.
            back.fromXml("<nope/>");
            Assert.Equal("b", back.Bucket);
        }
    }
}
