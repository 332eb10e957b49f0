-- The SQL Server database that the program's windows call through SystemDAL.DB: tables, the
-- table types of the table-valued parameters, and the stored procedures. Run it on the server
-- that FirstServer names, in the database that Database names (and on SecondServer when
-- InsertServer2 or InsertServer10 is "true").
--
-- DB.ToDataTable sends one column for each public property of the C# class, in declaration
-- order, and SQL Server matches them by position: each table type lists the class's columns in
-- that order.

-- Capture window ------------------------------------------------------------------------------

CREATE TABLE NewsDepartments (
    ID int IDENTITY(1,1) PRIMARY KEY,
    Site nvarchar(400) NULL,
    periodical int NOT NULL,
    ClassId int NOT NULL DEFAULT 0,
    Link nvarchar(2000) NOT NULL,
    MoreArticles nvarchar(1000) NULL,
    MoreArticles2 nvarchar(1000) NULL,
    Script nvarchar(max) NULL,
    BlockItem nvarchar(1000) NULL,
    Attribute nvarchar(100) NULL,
    ImageUrlSelector nvarchar(1000) NULL,
    DefaultImage nvarchar(2000) NULL,
    TitleSelector nvarchar(1000) NULL,
    WriterSelector nvarchar(1000) NULL,
    BodySelector nvarchar(1000) NULL,
    PublishDateSelector nvarchar(1000) NULL,
    AddToRemove nvarchar(400) NULL,
    DateType int NOT NULL DEFAULT 1,
    MoreCount int NOT NULL DEFAULT 0,
    PageNumber int NOT NULL DEFAULT 1,
    IsButton bit NOT NULL DEFAULT 0,
    IsDateAttr bit NOT NULL DEFAULT 0,
    IsPaging bit NOT NULL DEFAULT 0,
    PublishDateFieldValue nvarchar(100) NULL,
    ImageAttribute nvarchar(100) NULL,
    IsSinglePage bit NOT NULL DEFAULT 0,
    PageIncreasBy int NOT NULL DEFAULT 1,
    DateFormat nvarchar(100) NULL,
    TimeZone nvarchar(100) NULL
);
GO

CREATE TABLE News (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    Title nvarchar(max) NULL,
    Link nvarchar(2000) NULL,
    body nvarchar(max) NULL,
    periodical int NOT NULL,
    image1 nvarchar(400) NULL,
    image2 nvarchar(400) NULL,
    Writer nvarchar(400) NULL,
    ClassID int NULL,
    PostedDate datetime NULL,
    Rate int NULL,
    PublishDate datetime NULL,
    approved bit NULL,
    createduser nvarchar(100) NULL,
    EntryCode nvarchar(100) NULL,
    viewed int NULL,
    userrate int NULL,
    IsPK bit NULL,
    countryId int NULL,
    rsslink int NULL,
    rssclass int NULL,
    gencode bigint NULL,
    videohtml nvarchar(max) NULL,
    videourl nvarchar(2000) NULL,
    imageurl nvarchar(2000) NULL,
    writerid int NULL,
    publishdatestring nvarchar(400) NULL,
    LargeImgsize int NULL,
    SmallImgSize int NULL,
    relatedkeywords int NULL,
    DateFormat nvarchar(100) NULL
);
GO

CREATE TYPE InsertedNews AS TABLE (
    Title nvarchar(max) NULL,
    Link nvarchar(2000) NULL,
    body nvarchar(max) NULL,
    periodical int NULL,
    image1 nvarchar(400) NULL,
    image2 nvarchar(400) NULL,
    Writer nvarchar(400) NULL,
    ClassID int NULL,
    PostedDate datetime NULL,
    Rate int NULL,
    PublishDate datetime NULL,
    approved bit NULL,
    createduser nvarchar(100) NULL,
    EntryCode nvarchar(100) NULL,
    viewed int NULL,
    userrate int NULL,
    IsPK bit NULL,
    countryId int NULL,
    rsslink int NULL,
    rssclass int NULL,
    gencode bigint NULL,
    videohtml nvarchar(max) NULL,
    videourl nvarchar(2000) NULL,
    imageurl nvarchar(2000) NULL,
    writerid int NULL,
    publishdatestring nvarchar(400) NULL,
    LargeImgsize int NULL,
    SmallImgSize int NULL,
    relatedkeywords int NULL,
    DateFormat nvarchar(100) NULL
);
GO

-- Each capture worker takes one page of 10 sites.
CREATE PROCEDURE GetNewsPapersCount
AS
    SELECT (COUNT(*) + 9) / 10 AS PagesCount FROM NewsDepartments;
GO

CREATE PROCEDURE GetNewsDepartments @PageNumber int
AS
    SELECT ClassId, Link, periodical, MoreArticles, MoreArticles2, Script, BlockItem, Attribute,
           ImageUrlSelector, DefaultImage, TitleSelector, WriterSelector, BodySelector,
           PublishDateSelector, AddToRemove, DateType, MoreCount, PageNumber, IsButton, IsDateAttr,
           IsPaging, Site, PublishDateFieldValue, ImageAttribute, IsSinglePage, PageIncreasBy,
           DateFormat, TimeZone
    FROM NewsDepartments
    ORDER BY ID
    OFFSET (@PageNumber - 1) * 10 ROWS FETCH NEXT 10 ROWS ONLY;
GO

CREATE PROCEDURE GetNewsIDByNewsLink @Link nvarchar(2000), @PeriodicalID int
AS
    SELECT ID FROM News WHERE Link = @Link AND periodical = @PeriodicalID;
GO

CREATE PROCEDURE sp_InsertNewsTempStaging_4DataEntry_ByTVP @NewsListParameterTVP InsertedNews READONLY
AS
    INSERT INTO News (Title, Link, body, periodical, image1, image2, Writer, ClassID, PostedDate,
                      Rate, PublishDate, approved, createduser, EntryCode, viewed, userrate, IsPK,
                      countryId, rsslink, rssclass, gencode, videohtml, videourl, imageurl,
                      writerid, publishdatestring, LargeImgsize, SmallImgSize, relatedkeywords,
                      DateFormat)
    SELECT Title, Link, body, periodical, image1, image2, Writer, ClassID, PostedDate, Rate,
           PublishDate, approved, createduser, EntryCode, viewed, userrate, IsPK, countryId,
           rsslink, rssclass, gencode, videohtml, videourl, imageurl, writerid,
           publishdatestring, LargeImgsize, SmallImgSize, relatedkeywords, DateFormat
    FROM @NewsListParameterTVP;
GO

-- Main window ---------------------------------------------------------------------------------

CREATE TABLE Accounts (
    id int IDENTITY(1,1) PRIMARY KEY,
    profile_name nvarchar(200) NULL,
    profile_id nvarchar(100) NOT NULL, -- the account's screen name
    [Count] int NOT NULL DEFAULT 1,    -- 0 leaves the account out of the timeline queries
    IsComp bit NOT NULL DEFAULT 0
);
GO

CREATE TYPE Tweets AS TABLE (
    id int NULL,
    message nvarchar(max) NULL,
    picture nvarchar(2000) NULL,
    description nvarchar(max) NULL,
    link nvarchar(2000) NULL,
    created_time datetime NULL,
    profile_id int NULL,
    postcode nvarchar(50) NULL,
    inreplystatusid nvarchar(50) NULL,
    IsRetweet bit NULL
);
GO

CREATE TYPE TweetsMedia AS TABLE (
    ID int NULL,
    Mediaurl nvarchar(2000) NULL,
    Mediapath nvarchar(2000) NULL,
    Type nvarchar(50) NULL,
    TweetID int NULL
);
GO

CREATE TYPE UpdateMedia AS TABLE (
    TweetID int NULL
);
GO

-- The same tables for the general accounts and for the comp accounts. The temp tables hold one
-- account's batch, keyed by the batch's own tweet ids, until it is moved.
CREATE TABLE temp_tweets (id int NOT NULL, message nvarchar(max) NULL, picture nvarchar(2000) NULL, description nvarchar(max) NULL, link nvarchar(2000) NULL, created_time datetime NULL, profile_id int NULL, postcode nvarchar(50) NULL, inreplystatusid nvarchar(50) NULL, IsRetweet bit NULL);
CREATE TABLE temp_tweet_media (ID int NULL, Mediaurl nvarchar(2000) NULL, Mediapath nvarchar(2000) NULL, Type nvarchar(50) NULL, TweetID int NOT NULL);
CREATE TABLE tweets (id int IDENTITY(1,1) PRIMARY KEY, message nvarchar(max) NULL, picture nvarchar(2000) NULL, description nvarchar(max) NULL, link nvarchar(2000) NULL, created_time datetime NULL, profile_id int NULL, postcode nvarchar(50) NULL, inreplystatusid nvarchar(50) NULL, IsRetweet bit NULL);
CREATE TABLE tweet_media (id int IDENTITY(1,1) PRIMARY KEY, mediaurl nvarchar(2000) NULL, mediapath nvarchar(2000) NULL, type nvarchar(50) NULL, tweetid int NOT NULL, HasCopied bit NOT NULL DEFAULT 0);
CREATE TABLE temp_comp_tweets (id int NOT NULL, message nvarchar(max) NULL, picture nvarchar(2000) NULL, description nvarchar(max) NULL, link nvarchar(2000) NULL, created_time datetime NULL, profile_id int NULL, postcode nvarchar(50) NULL, inreplystatusid nvarchar(50) NULL, IsRetweet bit NULL);
CREATE TABLE temp_comp_tweet_media (ID int NULL, Mediaurl nvarchar(2000) NULL, Mediapath nvarchar(2000) NULL, Type nvarchar(50) NULL, TweetID int NOT NULL);
CREATE TABLE comp_tweets (id int IDENTITY(1,1) PRIMARY KEY, message nvarchar(max) NULL, picture nvarchar(2000) NULL, description nvarchar(max) NULL, link nvarchar(2000) NULL, created_time datetime NULL, profile_id int NULL, postcode nvarchar(50) NULL, inreplystatusid nvarchar(50) NULL, IsRetweet bit NULL);
CREATE TABLE comp_tweet_media (id int IDENTITY(1,1) PRIMARY KEY, mediaurl nvarchar(2000) NULL, mediapath nvarchar(2000) NULL, type nvarchar(50) NULL, tweetid int NOT NULL, HasCopied bit NOT NULL DEFAULT 0);
GO

CREATE PROCEDURE GetAllGeneralAccounts2
AS
    SELECT id, profile_name, profile_id, [Count] FROM Accounts WHERE IsComp = 0;
GO

CREATE PROCEDURE GetAllAccounts
AS
    SELECT id, profile_name, profile_id, [Count] FROM Accounts WHERE IsComp = 1;
GO

CREATE PROCEDURE GetAllAccounts2
AS
    SELECT id, profile_name, profile_id, [Count] FROM Accounts;
GO

CREATE PROCEDURE usp_Insert_tweets_ByTVP @TweetsList Tweets READONLY, @TweetMediaList TweetsMedia READONLY
AS
BEGIN
    INSERT INTO temp_tweets SELECT * FROM @TweetsList;
    INSERT INTO temp_tweet_media SELECT * FROM @TweetMediaList;
END
GO

CREATE PROCEDURE usp_Insertcomp_tweets_ByTVP @CompTweetsList Tweets READONLY, @CompTweetMediaList TweetsMedia READONLY
AS
BEGIN
    INSERT INTO temp_comp_tweets SELECT * FROM @CompTweetsList;
    INSERT INTO temp_comp_tweet_media SELECT * FROM @CompTweetMediaList;
END
GO

-- A batch is 100 tweets.
CREATE PROCEDURE GetLoopsCountToMoveTweets
AS
    SELECT (COUNT(*) + 99) / 100 FROM temp_tweets;
GO

CREATE PROCEDURE GetLoopsCountToMoveTweetsComp
AS
    SELECT (COUNT(*) + 99) / 100 FROM temp_comp_tweets;
GO

-- Moves the first batch of the temp tables: tweets whose postcode is not stored yet go into
-- tweets, their media into tweet_media pointing at the stored tweet, not yet copied.
CREATE PROCEDURE usp_MoveTweetsFromTempTweetsToTweetsLoop
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Batch TABLE (id int NOT NULL);
    DECLARE @Stored TABLE (TempID int NOT NULL, TweetID int NOT NULL);
    INSERT INTO @Batch SELECT DISTINCT TOP (100) id FROM temp_tweets ORDER BY id;
    MERGE INTO tweets AS t
    USING (SELECT tt.* FROM temp_tweets tt JOIN @Batch b ON b.id = tt.id
           WHERE NOT EXISTS (SELECT 1 FROM tweets x WHERE x.postcode = tt.postcode)) AS s
    ON 1 = 0
    WHEN NOT MATCHED THEN
        INSERT (message, picture, description, link, created_time, profile_id, postcode, inreplystatusid, IsRetweet)
        VALUES (s.message, s.picture, s.description, s.link, s.created_time, s.profile_id, s.postcode, s.inreplystatusid, s.IsRetweet)
    OUTPUT s.id, inserted.id INTO @Stored (TempID, TweetID);
    INSERT INTO tweet_media (mediaurl, mediapath, type, tweetid, HasCopied)
    SELECT m.Mediaurl, m.Mediapath, m.Type, st.TweetID, 0 FROM temp_tweet_media m JOIN @Stored st ON st.TempID = m.TweetID;
    DELETE m FROM temp_tweet_media m JOIN @Batch b ON b.id = m.TweetID;
    DELETE s FROM temp_tweets s JOIN @Batch b ON b.id = s.id;
END
GO

CREATE PROCEDURE usp_MoveTweetsFromTempCompTweetsToCompTweetsLoop
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Batch TABLE (id int NOT NULL);
    DECLARE @Stored TABLE (TempID int NOT NULL, TweetID int NOT NULL);
    INSERT INTO @Batch SELECT DISTINCT TOP (100) id FROM temp_comp_tweets ORDER BY id;
    MERGE INTO comp_tweets AS t
    USING (SELECT tt.* FROM temp_comp_tweets tt JOIN @Batch b ON b.id = tt.id
           WHERE NOT EXISTS (SELECT 1 FROM comp_tweets x WHERE x.postcode = tt.postcode)) AS s
    ON 1 = 0
    WHEN NOT MATCHED THEN
        INSERT (message, picture, description, link, created_time, profile_id, postcode, inreplystatusid, IsRetweet)
        VALUES (s.message, s.picture, s.description, s.link, s.created_time, s.profile_id, s.postcode, s.inreplystatusid, s.IsRetweet)
    OUTPUT s.id, inserted.id INTO @Stored (TempID, TweetID);
    INSERT INTO comp_tweet_media (mediaurl, mediapath, type, tweetid, HasCopied)
    SELECT m.Mediaurl, m.Mediapath, m.Type, st.TweetID, 0 FROM temp_comp_tweet_media m JOIN @Stored st ON st.TempID = m.TweetID;
    DELETE m FROM temp_comp_tweet_media m JOIN @Batch b ON b.id = m.TweetID;
    DELETE s FROM temp_comp_tweets s JOIN @Batch b ON b.id = s.id;
END
GO

CREATE PROCEDURE UPDATETweetMedia @tweets UpdateMedia READONLY
AS
    UPDATE tweet_media SET HasCopied = 1 WHERE tweetid IN (SELECT TweetID FROM @tweets);
GO

CREATE PROCEDURE UPDATETweetMediaComp @tweets UpdateMedia READONLY
AS
    UPDATE comp_tweet_media SET HasCopied = 1 WHERE tweetid IN (SELECT TweetID FROM @tweets);
GO

CREATE PROCEDURE DELETETempTweets
AS
BEGIN
    DELETE FROM temp_tweet_media;
    DELETE FROM temp_tweets;
END
GO

CREATE PROCEDURE DELETETempCompTweets
AS
BEGIN
    DELETE FROM temp_comp_tweet_media;
    DELETE FROM temp_comp_tweets;
END
GO

-- Image window --------------------------------------------------------------------------------

CREATE TYPE FilterdImages AS TABLE (
    Image nvarchar(400) NULL,
    NewsID bigint NULL,
    Status bit NULL,
    CreatedDate datetime NULL,
    PublishDate datetime NULL
);
GO

CREATE TABLE ImageFilter (
    ID bigint IDENTITY(1,1) PRIMARY KEY,
    Image nvarchar(400) NULL,
    NewsID bigint NULL,
    Status bit NULL,
    CreatedDate datetime NULL,
    PublishDate datetime NULL
);
GO

-- A page is 100 articles.
CREATE PROCEDURE GetNewsImageToFilter_Count @Year int, @LastDate date
AS
    SELECT (COUNT(*) + 99) / 100 FROM News
    WHERE YEAR(PublishDate) = @Year AND CAST(PublishDate AS date) <= @LastDate;
GO

CREATE PROCEDURE GetNewsImageToFilter @PageNumber int, @Year int, @LastDate date
AS
    SELECT ID, PublishDate, image1 FROM News
    WHERE YEAR(PublishDate) = @Year AND CAST(PublishDate AS date) <= @LastDate
    ORDER BY ID
    OFFSET (@PageNumber - 1) * 100 ROWS FETCH NEXT 100 ROWS ONLY;
GO

CREATE PROCEDURE InsertImageFilter @ImageFilter FilterdImages READONLY
AS
    INSERT INTO ImageFilter (Image, NewsID, Status, CreatedDate, PublishDate)
    SELECT Image, NewsID, Status, CreatedDate, PublishDate FROM @ImageFilter;
GO
