<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the extract report (TimingDataInformation.ToXmlReport) into the HTML summary report. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />

  <xsl:template match="/netperfReport">
    <html>
      <head>
        <title>NetPerf summary report</title>
      </head>
      <body>
        <h1>NetPerf summary report</h1>
        <xsl:for-each select="process">
          <p>Process <xsl:value-of select="@id" /> (<xsl:value-of select="@name" />)</p>
        </xsl:for-each>
        <p>Total execution time: <xsl:value-of select="@totalExecutionTime" /> ticks; method time <xsl:value-of select="@totalMethodTime" />, child time <xsl:value-of select="@totalChildTime" /> ticks.</p>
        <table border="1">
          <tr>
            <th>Process</th>
            <th>Module</th>
            <th>Type</th>
            <th>Method</th>
            <th>Method time (ms)</th>
            <th>Child time (ms)</th>
          </tr>
          <xsl:for-each select="method">
            <xsl:variable name="ticksPerSecond" select="../process[@id = current()/@processId]/@ticksPerSecond" />
            <tr>
              <td><xsl:value-of select="@processId" /></td>
              <td><xsl:value-of select="@module" /></td>
              <td><xsl:value-of select="@type" /></td>
              <td><xsl:value-of select="@signature" /></td>
              <td><xsl:value-of select="format-number(@methodTime * 1000 div $ticksPerSecond, '0.000')" /></td>
              <td><xsl:value-of select="format-number(@childTime * 1000 div $ticksPerSecond, '0.000')" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
